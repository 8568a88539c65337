/*
 * Three enums name the POS functions, the device function types and the device types, and the
 * properties hold one configuration's values. Every member written with "=" is an alias that
 * shares the value of an earlier member, so parsing either spelling yields the same value:
 * Enum.Parse of "PaymentUnit" gives TenderUnit's value.
 */
namespace GaldaRex.Model
{
    /// <summary>The configuration of one POS function: which device performs it, and how to reach that device.</summary>
    public class PosFunctionConfig
    {
        public enum PosFunctionEnum
        {
            /// <summary>
            /// Members take values in declaration order from 0, so inserting or moving one
            /// renumbers all the members after it, which changes the meaning of any value kept as a
            /// number.
            /// </summary>
            Mask, Barcode, Barcode2, Camera, CameraFace, CameraFinger, CardReader, CardReader_2, Printer, Printer_2,
            Pinpad, Pinpad_2, Locker, WeightLocker, ChipLocker, MotorTopDispenser, Dispense, DispenseBezel, LEDSpin,
            Battery, InputKeypad, CarrierBoard, MoneyChanger, PaymentTerminal, Extension, LineDisplay, CashDrawer,
            ReceiptPrinter_Comment, ReceiptPrinter_Fiscal, ReceiptPrinter_NonFiscal, ReceiptPrinter_Kitchen,
            Receiptprinter, ProductDispenser, PowerDispenserFueling, LabelPrinter
        }

        public enum DeviceFunctionTypeEnum
        {
            None, Barcode, Barcode2, Camera, RFIDCard, Locker, WeightLocker, ChipLocker, Dispenser, Dispense,
            CameraFinger, Communicator, InputKeypad, DispenseBezel, MoneyChanger, Extension,
            Drawer, TenderUnit, Printer, Wristband_Printer, Input, Output, LedIndicator, LineDisplay, ManagerPanel,
            ReceiptPrinter, ReceiptPrinter_Comment, ReceiptPrinter_Fiscal, ReceiptPrinter_NonFiscal, ReceiptPrinter_Kitchen,
            GiftcardPrinter, LabelPrinter,
            /// <summary>
            /// Aliases add no new values: a switch cannot have cases for both CashDrawer and
            /// Drawer, and ToString of an aliased value may return either name.
            /// </summary>
            CashDrawer = Drawer,
            PaymentUnit = TenderUnit,
            VideoCapture = Camera,
            Webcam = Camera,
            WristbandPrinter = Wristband_Printer,
            /// <summary>
            /// WindowsPrinter equals Printer, and Webcam and VideoCapture both equal Camera, so
            /// these device function types cannot be told apart by value alone.
            /// </summary>
            WindowsPrinter = Printer,
            IdentificationReader = RFIDCard
        }

        public enum DeviceTypeEnum
        {
            None, Midaria_Pos, Midaria_Pci, Epson_Pos, Epson_EPos, Hengstler_Indentification, Elatec_Idecenter,
            WindowsPrinter, Tiris, Glancetron_MagneticIN, Metrologic_Scanner, Webcam_Local, Webcam_Axis,
            Display_Module_Tiris, Display_Module_Swallow_Tiris, Display_Module_Mifare, Display_Module_Tiris_3antennas,
            InputOutput_Module, Kyoto_Hybrid_Magnetic, Kyoto_Hybrid_Mifare, Chiplock_IOHolder, Chiplock_Holder_Tiris,
            Manager_Panel, Zebra_wristbandprinter,
            /// <summary>
            /// The same alias rule holds here: ChipLocker and Chiplock_IOModule both equal
            /// Chiplock_IOHolder, and ChipLocker2 and Chiplock_MifareTiris both equal
            /// Chiplock_Holder_Tiris.
            /// </summary>
            MidariaPOS = Midaria_Pos,
            Midaria = Midaria_Pci,
            EpsonPOS = Epson_Pos,
            DigiPrintTransaction = Hengstler_Indentification,
            ElatecMifare = Elatec_Idecenter,
            TiriS2000M = Tiris,
            GlancetronMagnetic = Glancetron_MagneticIN,
            MetrologicQuantumT = Metrologic_Scanner,
            DisplayModuleTiris = Display_Module_Tiris,
            DisplayModuleSwallowTiris = Display_Module_Swallow_Tiris,
            DisplayModuleMifare = Display_Module_Mifare,
            DisplayModuleTiris3antennas = Display_Module_Tiris_3antennas,
            InputOutputModule = InputOutput_Module,
            ManagerPanel = Manager_Panel,
            WRISTBAND_PRINTER_ZEBRA = Zebra_wristbandprinter,
            Motor_Kyoto_HybridMagnetic = Kyoto_Hybrid_Magnetic,
            Motor_Kyoto_HybridMifare = Kyoto_Hybrid_Mifare,
            Chiplock_IOModule = Chiplock_IOHolder,
            ChipLocker = Chiplock_IOHolder,
            Chiplock_MifareTiris = Chiplock_Holder_Tiris,
            ChipLocker2 = Chiplock_Holder_Tiris
        }

        public int DeviceId { get; set; }
        public DeviceTypeEnum DeviceType { get; set; }
        public PosFunctionEnum PosFunction { get; set; }
        public string ConnectionString { get; set; }
        public int Index { get; set; }
        public bool SimulationMode { get; set; }
        public DeviceFlankDetectionEnum FlankDetection { get; set; }
        /// <summary>
        /// A byte, so only bus numbers 0 to 255 fit; the example program parses --bus with
        /// byte.Parse, which throws above 255.
        /// </summary>
        public byte BusId { get; set; }
    }
}
