/*
 * Base for wristband printer functions: it registers the function as a WristbandPrinter type, and
 * each derived printer implements RequestPrint and reports the outcome as one of the
 * RequestPrintResultEnum values.
 */
using GaldaRex.Model;
using Extensions = GaldaRex.Model.Extensions;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
	public abstract class WristbandPrinter : DeviceFunction
	{
		public enum RequestPrintResultEnum
		{
			Ok = 0,
			NoPrintersFound = 1,
			PrinterNotReady = 2,
			NoWristbands = 3,
			Open = 4,
			GeneralError = 5,
			ConnectionError = 6
		}

		protected WristbandPrinter(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
			: base(PosFunctionConfig.DeviceFunctionTypeEnum.WristbandPrinter, parent, posFunction, index, simulation)
		{
		}

		public abstract RequestPrintResultEnum RequestPrint(Extensions.Wristband wristband);
	}
}
