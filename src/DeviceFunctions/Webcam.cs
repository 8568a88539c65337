using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    /// <summary>
    /// Base for webcams. It keeps status and resolution, relays frames and captured images, and
    /// opens a WebcamForm for preview and capture.
    /// </summary>
    public abstract class Webcam : DeviceFunction
    {
        /// <summary>
        /// full webcam status overview
        /// </summary>
        public enum WebcamStatusEnum
        {
            Undefined = 0,
            Idle = 1,
            Capturing = 2,
        }

        /// <summary>
        /// used to signal status change
        /// </summary>
        /// <param name="status"></param>
        public delegate void StatusChangedEvent(WebcamStatusEnum status);

        /// <summary>
        /// fired on status change
        /// </summary>
        public event StatusChangedEvent StatusChanged;

        /// <summary>
        /// fired when image captured
        /// </summary>
        public event ImageEvent ImageCaptured;

        public delegate void ImageEvent(Image image);

        /// <summary>
        /// field containing current status
        /// </summary>
        private WebcamStatusEnum _status;

        /// <summary>
        /// fields used for saving resolution of pictures
        /// </summary>
        private Size? _resolution;

        /// <summary>
        /// fired when new frame is received
        /// </summary>
        public event ImageEvent OnFrame;

        /// <summary>
        /// begins the processing of new received frame
        /// </summary>
        public void OnFrameReceived(Image image)
        {
            //notify webcam form
            OnFrame(image);
        }

        /// <summary>
        /// webcam resolution
        /// </summary>
        public Size Resolution
        {
            get
            {
                // Until a subclass sets a resolution, it is 640x480.
                if (_resolution == null) _resolution = new Size(640, 480);
                return _resolution.Value;
            }
            protected set { _resolution = value; }
        }

        /// <summary>
        /// full webcam status overview
        /// </summary>
        public WebcamStatusEnum Status
        {
            get { return _status; }
            protected set
            {
                // StatusChanged fires only on a real change. Setting the same status again raises
                // nothing.
                if (_status != value)
                {
                    _status = value;
                    if (StatusChanged != null)
                    {
                        StatusChanged(_status);
                    }
                }
            }
        }

        /// <param name="parent"></param>
        /// <param name="posFunction"></param>
        /// <param name="index"></param>
        /// <param name="simulation"></param>
        public Webcam(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
            : base(DeviceFunctionTypeEnum.Webcam, parent, posFunction, index, simulation)
        {
            // After 100 ms, Status moves from Undefined to Idle on a separate thread.
            // StatusChanged for that move therefore fires on that thread, not on the constructing
            // one.
            new Thread(() =>
            {
                Thread.Sleep(100);
                if (Status == WebcamStatusEnum.Undefined) // a video started meanwhile keeps its status
                    Status = WebcamStatusEnum.Idle;
            }).Start();
        }

        private WebcamForm _form;

        /// <summary>
        /// opens a form with webcam image
        /// </summary>
        /// <param name="width">image width</param>
        /// <param name="height">image height</param>
        /// <param name="culture">language</param>
        public void Start(int width = 320, int height = 280, String culture = "nl-NL")
        {
            // One form is reused across calls until it is disposed. Closing the form disposes it,
            // so the next Start builds a new one.
            if(_form == null || _form.IsDisposed)
                _form = new WebcamForm(this, culture);

            //start preview in new thread so the calling thread will not be blocked
            new Thread(o =>
            {
                // Open shows the form modally, so this thread runs the form until it closes.
                _form.Open(width, height);
            }).Start();
        }

        /// <summary>
        /// method used for signaling the capture of new image
        /// </summary>
        /// <param name="image"></param>
        public void NotifyImageCaptured(Image image)
        {
            // With no subscriber, the image is dropped.
            if (ImageCaptured != null)
                ImageCaptured(image);
        }

        /// <summary>
        /// abstract method for starting the video into a picture box
        /// </summary>
        /// <param name="pictureBox"></param>
        /// <returns></returns>
        abstract public bool StartVideo(PictureBox pictureBox);

        /// <summary>
        /// abstract method for stopping the video
        /// </summary>
        abstract public void StopVideo();

        /// <summary>
        /// abstract method for obtaining webcam picture
        /// </summary>
        /// <returns></returns>
        abstract public Image CaptureScreen();
    }
}
