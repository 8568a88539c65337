/*
 * Tests for simulated device functions, the windows printer, the wristband printer and the webcam
 * form, driven through the WinForms dialogs these functions open. The constructor sets
 * DIRECTSHOW_CAMERAS to the camera names Desk, Door and Sim with their sizes, and the webcam tests
 * pick a camera by putting one of those names in the connection string. Spool and PrintWristband
 * set further environment variables so that printing lands in a temporary folder or file. The
 * helpers find the last visible form of a type in Application.OpenForms, reach controls by name
 * with C, and click buttons or call private handlers by reflection through form.Invoke. Every
 * config gets a fresh id from TcpPeer.NewDeviceId, so the tests share no devices.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GaldaRex.Hardware.DeviceFunctions;
using GaldaRex.Hardware.DeviceFunctions.Simulation.Controls;
using GaldaRex.Hardware.DeviceFunctions.SimulationControls;
using GaldaRex.Model;
using GaldaRex.Model.Extensions;
using GaldaRex.Model.Resources;
using Xunit;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.Tests
{
    public class MediaTests
    {
        /// <summary>
        /// Port of the camera server that Axis starts; it stays 0 until the first call and, being
        /// static, is then kept for the rest of the process.
        /// </summary>
        private static int _axisPort;

        public MediaTests()
        {
            // Set again for each test, since xUnit builds a new instance of the class for every
            // test; Desk offers two sizes, Door and Sim one each.
            Environment.SetEnvironmentVariable("DIRECTSHOW_CAMERAS", "Desk=320x240,640x480;Door=640x480;Sim=640x480");
        }

        [Fact]
        public void SimulationFunctionsOpenTheirDialogsAndReportWhatIsChosen()
        {
            // The peer only gives the I/O module an address; it is disposed once
            // SimulationFunctions returns or throws.
            using (var peer = new TcpPeer())
                SimulationFunctions(peer);
        }

        private void SimulationFunctions(TcpPeer peer)
        {
            // Config turns SimulationMode on, so each function below opens the simulation control
            // that the steps then find and drive.
            var epson = Config(DeviceTypeEnum.Epson_Pos);
            var drawer = Init<CashDrawer>(epson, PosFunctionEnum.CashDrawer);
            var printer = Init<ReceiptPrinter>(epson, PosFunctionEnum.ReceiptPrinter_NonFiscal);
            var display = Init<LineDisplay>(epson, PosFunctionEnum.LineDisplay);
            var reader = Init<IdentificationReader>(Config(DeviceTypeEnum.Tiris), PosFunctionEnum.CardReader);
            var payment = Init<PaymentUnit>(Config(DeviceTypeEnum.Midaria_Pci), PosFunctionEnum.PaymentTerminal);
            var io = Config(DeviceTypeEnum.InputOutput_Module);
            // The I/O module gets the peer's address in place of the COM name from Config, and its
            // input is still a SimulationInput, as asserted below.
            io.ConnectionString = peer.ConnectionString;
            var output = Devices.Extension<Output>(io, DeviceFunctionTypeEnum.Output);
            var input = Devices.Extension<Input>(io, DeviceFunctionTypeEnum.Input);
            var windowsPrinter = Devices.Extension<WindowsPrinter>(Config(DeviceTypeEnum.WindowsPrinter), DeviceFunctionTypeEnum.WindowsPrinter);
            var sim = Config(DeviceTypeEnum.Webcam_Local);
            // Sim is one of the camera names set in DIRECTSHOW_CAMERAS.
            sim.ConnectionString = "Sim";
            var webcam = Init<Webcam>(sim, PosFunctionEnum.Camera);

            IdentificationReader.Identification read = null;
            reader.IdentificationRead += (r, i) => read = i;
            reader.Start();
            Form form = Open<IdentificationReaderSimControl>();
            // Sending with no identification entered reports nothing, so read stays null.
            Click(form, "buttonSend");
            Assert.Null(read);
            // The fields are filled on the form's own thread through Invoke.
            form.Invoke(new Action(() => { C(form, "textBoxIdentification").Text = "4711"; C(form, "comboBoxType").Text = "MagneticCard"; }));
            Click(form, "buttonSend");
            Assert.True(Wait.Until(() => read != null));
            Assert.Equal("4711", read.Number);
            Assert.Equal(IdentificationReader.IdentificationReaderTypeEnum.MagneticCard, read.Type);
            reader.Stop();
            Closed(form);

            // printed starts at 0 and holds the last result reported by PrintComplete.
            ReceiptPrinter.ReceiptPrintResultEnum printed = 0;
            printer.PrintComplete += (p, r, result) => printed = result;
            printer.RequestPrint(new[] { "Coffee 2.50" }, 1);
            form = Open<ReceiptPrinterSimControl>();
            // The dialog lists each requested line as one item.
            Assert.Equal("Coffee 2.50", ((ListBox)C(form, "listBoxReceiptLines")).Items[0]);
            // The result picked in the dialog is the one PrintComplete reports after Finished is
            // clicked.
            form.Invoke(new Action(() => C(form, "comboBoxPrintResult").Text = "OK_PaperLow"));
            Click(form, "buttonReceiptPrinterFinished");
            Assert.True(Wait.Until(() => printed == ReceiptPrinter.ReceiptPrintResultEnum.OK_PaperLow));
            Closed(form);

            display.Show(new LineDisplay.Content { Lines = new[] { "Welcome", "Total 2.50 and some more" } });
            form = Open<LineDisplaySimControl>();
            // The second line has 24 characters and is shown cut to its first 20, joined to the
            // first line by a line break.
            Assert.True(Wait.Until(() => C(form, "labelDisplay").Text == "Welcome" + Environment.NewLine + "Total 2.50 and some "));
            form.Invoke(new Action(form.Close));
            Closed(form);

            // The drawer must report Closed first, so that the Open below is a change.
            Assert.True(Wait.Until(() => drawer.Status == CashDrawer.CashDrawerStatusEnum.Closed));
            CashDrawer.CashDrawerStatusEnum reported = 0;
            drawer.StatusPropertyChanged += () => reported = drawer.Status;
            drawer.Open();
            form = Open<CashDrawerSimControl>();
            // The change to Open has already been reported through StatusPropertyChanged by the
            // time the dialog is found.
            Assert.Equal(CashDrawer.CashDrawerStatusEnum.Open, reported);
            Click(form, "buttonCashDrawerClose");
            Assert.True(Wait.Until(() => reported == CashDrawer.CashDrawerStatusEnum.Closed));
            Closed(form);

            // paid holds the whole result and is reset to null before the second payment, so each
            // wait sees only its own result.
            PaymentUnit.PaymentResultType? paid = null;
            payment.OnPaymentResult += r => { paid = r; return true; };
            Assert.Equal(PaymentUnit.StartPaymentResultEnum.Started, payment.StartPayment(12.50m, "R1"));
            form = Open<PaymentUnitSimControl>();
            // SelectedItem takes the enum value itself, not its text.
            form.Invoke(new Action(() => ((ComboBox)C(form, "comboBoxPaymentResult")).SelectedItem = PaymentUnit.PaymentResultEnum.Failed));
            Click(form, "buttonPaymentFinished");
            Assert.True(Wait.Until(() => paid != null));
            Assert.Equal(PaymentUnit.PaymentResultEnum.Failed, paid.Value.PaymentResult);
            Assert.Equal(PaymentMethodEnum.Pinpas, paid.Value.PaymentMethod);
            // Amount and reference come back as they were passed to StartPayment.
            Assert.Equal(12.50m, paid.Value.Amount);
            Assert.Equal("R1", paid.Value.Reference);
            Closed(form);
            paid = null;
            payment.StartPayment(3m, "R2");
            form = Open<PaymentUnitSimControl>();
            // AbortPayment while the dialog is open reports Aborted to the same handler.
            payment.AbortPayment();
            Assert.True(Wait.Until(() => paid != null));
            Assert.Equal(PaymentUnit.PaymentResultEnum.Aborted, paid.Value.PaymentResult);
            Closed(form);

            Assert.IsType<SimulationInput>(input);
            output.Set(Output.OutputStateEnum.On);
            // The state set on the output is read back unchanged by Get.
            Assert.Equal(Output.OutputStateEnum.On, output.Get());

            // Spool points XDG_OPEN_SPOOL at a new folder, where the printed file must appear
            // under the name passed to Print.
            var spool = Spool();
            windowsPrinter.Print(new byte[] { 1, 2, 3 }, "sim.pdf");
            Assert.True(Wait.Until(() => File.Exists(Path.Combine(spool, "sim.pdf"))));

            // Starts the camera with a width of 300, a height of 200 and the UI culture's name.
            webcam.Start(300, 200, CultureInfo.CurrentUICulture.Name);
            form = Open<WebcamForm>();
            Assert.True(Wait.Until(() => C(form, "labelConnectingInfo").Text == GaldaRexResource.Resource("WebCamCapturing")));
            // Cancel closes the form while it is capturing.
            Click(form, "buttonCancel");
            Closed(form);
        }

        [Fact]
        public void WindowsPrinterPrintsAFileThroughTheShell()
        {
            // The printer name carries a fresh id, so each run gets its own device.
            var printer = Devices.Init<WindowsPrinter>(DeviceTypeEnum.WindowsPrinter, PosFunctionEnum.ReceiptPrinter_NonFiscal, "Office" + TcpPeer.NewDeviceId());
            var spool = Spool();
            printer.Print(Encoding.ASCII.GetBytes("%PDF-1.4 ticket"), "ticket.pdf");
            var file = Path.Combine(spool, "ticket.pdf");
            Assert.True(Wait.Until(() => File.Exists(file)));
            // The bytes arrive unchanged in the spool file under the given name.
            Assert.Equal("%PDF-1.4 ticket", File.ReadAllText(file));

            // with no program to print through, the failure reaches the caller
            var path = Environment.GetEnvironmentVariable("PATH");
            // With PATH reduced to the spool folder, Print throws Win32Exception; finally puts
            // PATH back even when the assertion fails.
            Environment.SetEnvironmentVariable("PATH", spool);
            try
            {
                Assert.Throws<System.ComponentModel.Win32Exception>(() => printer.Print(new byte[] { 1 }, "unprinted.pdf"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void ZebraPrinterPrintsAWristband()
        {
            var path = Path.GetTempFileName();
            var result = PrintWristband(path, "^XA^FDGuest 12^FS^XZ");
            // The base64 content is decoded and written as text to the path, which is read back
            // whole.
            Assert.Equal(WristbandPrinter.RequestPrintResultEnum.Ok, result);
            Assert.Equal("^XA^FDGuest 12^FS^XZ", File.ReadAllText(path));
        }

        [Fact]
        public void ZebraPrinterReportsNoPrinterAndAnUnopenablePath()
        {
            // A null path leaves ZEBRA_USB_PRINTERS unset, which the printer reports as
            // NoPrintersFound.
            Assert.Equal(WristbandPrinter.RequestPrintResultEnum.NoPrintersFound, PrintWristband(null, "^XA^XZ"));
            var file = Path.GetTempFileName();
            // A path below an existing file cannot be opened, which gives ConnectionError.
            Assert.Equal(WristbandPrinter.RequestPrintResultEnum.ConnectionError, PrintWristband(Path.Combine(file, "usb"), "^XA^XZ"));
        }

        [Theory]
        [InlineData(DeviceTypeEnum.Webcam_Axis, true)]
        [InlineData(DeviceTypeEnum.Webcam_Local, true)]
        [InlineData(DeviceTypeEnum.Webcam_Local, false)]
        public void WebcamFormCapturesCropsAndApplies(DeviceTypeEnum type, bool drag)
        {
            // Webcam_Axis gets the local camera server's address with user and secret; a local
            // camera uses Desk when dragging and Door otherwise.
            var webcam = Devices.Init<Webcam>(type, PosFunctionEnum.Camera, type == DeviceTypeEnum.Webcam_Axis ? Axis() + ";user;secret" : drag ? "Desk" : "Door");
            Image captured = null;
            webcam.ImageCaptured += image => captured = image;
            webcam.Start(300, 200, CultureInfo.CurrentUICulture.Name);
            var form = Open<WebcamForm>();
            Assert.True(Wait.Until(() => C(form, "labelConnectingInfo").Text == GaldaRexResource.Resource("WebCamCapturing")));
            // each frame shown releases the one it replaces
            var video = (PictureBox)C(form, "panelCapturedImagePanel").Controls[0];
            // Reads the PictureBox image on the form's thread, since the frames are replaced
            // there.
            Func<Image> shown = () => (Image)form.Invoke(new Func<Image>(() => video.Image));
            Image frame = null;
            Assert.True(Wait.Until(() => (frame = shown()) != null));
            Assert.True(Wait.Until(() => shown() != frame));
            // The first frame has been replaced, and reading Width from a disposed image throws
            // ArgumentException, which shows it was released.
            Assert.Throws<ArgumentException>(() => frame.Width);
            var box = C(form, "pictureBoxCapturedImage");
            // Capture shows a frame in pictureBoxCapturedImage, where the selection is made.
            Click(form, "buttonCapture");
            if (!drag)
            {
                // an image imported after the capture, and a click without a drag: Apply takes the whole image
                form.Invoke(new Action(() =>
                {
                    // The 200 x 100 bitmap replaces the capture, and a press and release at one
                    // point leave no selection.
                    Handler(form, "ShowCapturedImage", new Bitmap(200, 100));
                    Handler(form, "pictureBoxCapturedImage_MouseDown", box, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                    Handler(form, "pictureBoxCapturedImage_MouseUp", box, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                }));
                Click(form, "buttonApply");
                Assert.True(Wait.Until(() => captured != null));
                Assert.Equal(new Size(200, 100), captured.Size);
                Closed(form);
                return;
            }
            form.Invoke(new Action(() =>
            {
                // drag a selection of 150 x 100 (the 300:200 ratio) over the captured 640 x 480 image, shown at the box's size
                Handler(form, "pictureBoxCapturedImage_MouseDown", box, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                // Dragging from (10,10) to (160,110) selects 150 x 100 box pixels.
                Handler(form, "pictureBoxCapturedImage_MouseMove", box, new MouseEventArgs(MouseButtons.Left, 0, 160, 110, 0));
                Handler(form, "pictureBoxCapturedImage_MouseUp", box, new MouseEventArgs(MouseButtons.Left, 1, 160, 110, 0));
            }));
            Click(form, "buttonApply");
            Assert.True(Wait.Until(() => captured != null));
            // Apply delivers the crop as a JPEG.
            Assert.Equal(ImageFormat.Jpeg.Guid, captured.RawFormat.Guid);
            // The selection is scaled from box pixels to image pixels: with a box 300 wide, 150 *
            // 640 / 300 = 320, and the bounds of 1 either way allow for rounding.
            Assert.InRange(captured.Width, 150 * 640 / box.Width - 1, 150 * 640 / box.Width + 1);
            Assert.InRange(captured.Height, 100 * 480 / box.Height - 1, 100 * 480 / box.Height + 1);
            Closed(form);
        }

        [Fact]
        public void WebcamFormReportsAnUnlistedCameraAndWrongCredentials()
        {
            foreach (var webcam in new[] {
                Devices.Init<Webcam>(DeviceTypeEnum.Webcam_Local, PosFunctionEnum.Camera, "Attic"),
                Devices.Init<Webcam>(DeviceTypeEnum.Webcam_Axis, PosFunctionEnum.Camera, Axis() + ";user;wrong") })
            {
                webcam.Start(300, 200, CultureInfo.CurrentUICulture.Name);
                var form = Open<WebcamForm>();
                // shorten the 20 s wait for a first frame
                form.Invoke(new Action(() => typeof(WebcamForm).GetField("_connectingCounter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, 1600)));
                // An unlisted name such as Attic and a wrong password both end in the same failure
                // text.
                Assert.True(Wait.Until(() => C(form, "labelConnectingInfo").Text == GaldaRexResource.Resource("ConnectionToCameraFailed")));
                Click(form, "buttonCancel");
                Closed(form);
            }
        }

        private static WristbandPrinter.RequestPrintResultEnum PrintWristband(string path, string zpl)
        {
            // A fresh wristband printer with an empty connection string; ZEBRA_USB_PRINTERS is set
            // to path for this one call only.
            var printer = Devices.Extension<WristbandPrinter>(new PosFunctionConfig
                { DeviceId = TcpPeer.NewDeviceId(), DeviceType = DeviceTypeEnum.Zebra_wristbandprinter, ConnectionString = "" }, DeviceFunctionTypeEnum.WristbandPrinter);
            Environment.SetEnvironmentVariable("ZEBRA_USB_PRINTERS", path);
            try
            {
                // MergedContent carries the ZPL as base64 of its UTF-8 bytes.
                return printer.RequestPrint(new Wristband { MergedContent = Convert.ToBase64String(Encoding.UTF8.GetBytes(zpl)) });
            }
            finally
            {
                // Cleared in finally so that later tests don't see this path.
                Environment.SetEnvironmentVariable("ZEBRA_USB_PRINTERS", null);
            }
        }

        private static string Spool()
        {
            // The folder name carries a fresh id and is not created here.
            var spool = Path.Combine(Path.GetTempPath(), "spool" + TcpPeer.NewDeviceId());
            Environment.SetEnvironmentVariable("XDG_OPEN_SPOOL", spool);
            return spool;
        }

        /// <summary>The stand-in Axis camera, started once in this process on a free port, refusing other credentials than user/secret.</summary>
        private static string Axis()
        {
            // The server starts only on the first call, on a background thread so it doesn't keep
            // the process alive, and the call returns once a TCP connect to it succeeds.
            if (_axisPort == 0)
            {
                _axisPort = TcpPeer.FreePort();
                new Thread(() => AxisCamera.Program.Main(new[] { _axisPort.ToString(), "user", "secret" })) { IsBackground = true }.Start();
                Assert.True(Wait.Until(() =>
                {
                    try { new TcpClient("127.0.0.1", _axisPort).Close(); return true; }
                    catch (SocketException) { return false; }
                }));
            }
            return "127.0.0.1:" + _axisPort;
        }

        private static PosFunctionConfig Config(DeviceTypeEnum type)
        {
            var id = TcpPeer.NewDeviceId();
            // The id also goes into the COM name, so each config has its own connection string: id
            // 7 gives COM7.
            return new PosFunctionConfig { DeviceId = id, DeviceType = type, ConnectionString = "COM" + id, SimulationMode = true };
        }

        private static T Init<T>(PosFunctionConfig config, PosFunctionEnum posFunction) where T : DeviceFunction
        {
            // Sets PosFunction on the config passed in, so the shared epson config is switched
            // before each of its functions is built.
            config.PosFunction = posFunction;
            return HardwareManager.InitDeviceFunction<T>(config);
        }

        private static T Open<T>() where T : Form
        {
            T form = null;
            Assert.True(Wait.Until(() =>
            {
                // OpenForms can change on another thread while it is being enumerated, which
                // throws InvalidOperationException; that try simply counts as not found, and
                // Wait.Until retries.
                try
                {
                    lock (Application.OpenForms)
                        form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible);
                }
                catch (InvalidOperationException)
                {
                }
                return form != null;
            }, 10000), typeof(T).Name + " did not open");
            return form;
        }

        private static void Closed(Form form)
        {
            // A form counts as closed once it is disposed or only hidden.
            Assert.True(Wait.Until(() => form.IsDisposed || !form.Visible), form.Name + " did not close");
        }

        private static Control C(Form form, string name)
        {
            // Find searches all nested controls, and the first match is used; a name with no match
            // throws.
            return form.Controls.Find(name, true)[0];
        }

        private static void Click(Form form, string button)
        {
            // PerformClick runs on the form's thread, so the button's handler runs as if clicked.
            form.Invoke(new Action(() => ((Button)C(form, button)).PerformClick()));
        }

        private static void Handler(Form form, string name, params object[] args)
        {
            // Finds a private instance handler by its name and calls it with the given arguments;
            // the callers do this inside form.Invoke.
            form.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }
    }
}
