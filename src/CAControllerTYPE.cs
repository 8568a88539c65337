namespace GaldaRex.Hardware
{
    /// <summary>
    /// Controllertypes die de CargoAccess software ondersteunt
    /// </summary>
    public enum CAControllerTYPE
    {

        /// <summary>
        /// UNO2004 Multilock
        /// </summary>
        ComPort = 250,

        /// <summary>
        /// UNO2019 Chiplock I/Os Trans-MaC (only outputs)
        /// </summary>
        UNO1019_IO = 251,

        /// <summary>
        /// Every member has an explicit number, so declaration order carries no meaning. No member
        /// is 0, so default(CAControllerTYPE) matches no name. The values 250 to 252 sit apart from
        /// the module numbers. A new member needs an unused value, because C# accepts duplicate
        /// enum values silently.
        /// </summary>
        TibboCardReader = 252,

        /// <summary>
        /// UNO-2023 Chiplock Ethernet I/O module for Hengstler
        /// </summary>
        ChiplockIOModule = 19,

        /// <summary>
        /// UNO-2026 I/O module
        /// </summary>
        IOModule = 1,


        /// <summary>
        /// UNO-2008 Multilock module 2 - Chiplock
        /// </summary>
        ChiplockAccessTiris = 20,

        /// <summary>
        /// UNO1034 Multilock module met Mifare
        /// </summary>
        ChiplockAccessMifare = 26,

        /// <summary>
        /// UNO-2008 Multilock module 2 - Trans-Mac
        /// </summary>
        MultilockModule = 2,


        /// <summary>
        /// UNO-2010 Uitgave Module
        /// </summary>
        Swallowmodule = 4,

        /// <summary>
        /// 6 fills the gap between Swallowmodule (4) and BillboardL (7). Among the low numbers, 5
        /// and 9 stay unused, and 27 to 100 are free before AM_IC (101).
        /// </summary>
        CompeteModule = 6,

        /// <summary>
        /// UNO-2015 De 2 delige display module
        /// </summary>
        DisplayModule = 3,

        /// <summary>
        /// UNO-2018 Display module Mifare, display + MifareReader
        /// </summary>
        DisplayModuleMifare = 15,

        /// <summary>
        /// UNO-2007 Billboard links
        /// </summary>
        BillboardL = 7,

        /// <summary>
        /// UNO-2007 Billboard rechts
        /// </summary>
        BillboardR = 8,

        /// <summary>
        /// UNO-2021 Manager panel met barcodeHandscanner
        /// </summary>
        BarcodeWithDisplay = 16,

        /// <summary>
        /// UNO-2024 Mifareleser Aantit
        /// </summary>
        MifareAP = 10,

        /// <summary>
        /// UNO-2020 TPC
        /// </summary>
        TPC = 11,
        /// <summary>
        /// ?? Idem UNO-2019
        /// </summary>
        BonprinterHengstler = 21,

        /// <summary>
        /// UNO-2025 Barcodelezer, met extern zelfstandig bakje voor creditcard
        /// </summary>
        BarcodeReader = 12,

        /// <summary>
        /// UNO-2012 MifareSchuif (spitter)
        /// </summary>
        MifareReader = 13,

        /// <summary>
        /// UNO-2006 Magneetkaartschuif (spitter)
        /// </summary>
        MagneetkaartSpitterTransMaC = 22,

        /// <summary>
        /// UNO-2006 Magneetkaartschuif (spitter)
        /// </summary>
        SpitterKyoto = 24,

        /// <summary>
        /// Magneetkaartschuif (spitter) (Omron)
        /// </summary>
        MagneetkaartSpitterOmron = 23,

        /// <summary>
        /// UNO2022 Managerpanel
        /// </summary>
        DataBaseCardReader = 17,

        /// <summary>
        /// UNO-2017 Mifareschuif
        /// </summary>
        MifareSpitterTransMaC = 18,


        /// <summary>
        /// UNO-2011 Cashflow module
        /// </summary>
        CashFlow = 14,

        /// <summary>
        /// Networkmanager Libra
        /// </summary>
        ManagerPanel = 25,

        /// <summary>
        /// Intercontrol, also known as UNO-2015
        /// </summary>
        AM_IC = 101,


        /// <summary>
        /// Multicontrol, also known as UNO-2008
        /// </summary>
        AM_MC = 102
    }


}
