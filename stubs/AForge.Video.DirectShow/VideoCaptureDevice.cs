// Replacement for AForge.Video.DirectShow's capture device: a camera from DIRECTSHOW_CAMERAS delivers generated frames of its chosen frame size while running. Not AForge's code.
using System;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace AForge.Video.DirectShow
{
    public class VideoCapabilities
    {
        public Size FrameSize { get; set; }
    }

    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; private set; }
    }

    public class VideoCaptureDevice
    {
        private readonly string _name;
        private Thread _thread;
        private volatile bool _stop;

        public VideoCaptureDevice(string deviceMoniker)
        {
            string[] parts = deviceMoniker.Split('=');
            _name = parts[0];
            VideoCapabilities = parts[1].Split(',').Select(size => size.Split('x')).Select(size => new VideoCapabilities { FrameSize = new Size(Int32.Parse(size[0]), Int32.Parse(size[1])) }).ToArray();
        }

        public event EventHandler<NewFrameEventArgs> NewFrame;

        public VideoCapabilities[] VideoCapabilities { get; private set; }

        public VideoCapabilities VideoResolution { get; set; }

        public bool IsRunning
        {
            get { return _thread != null && _thread.IsAlive; }
        }

        public void Start()
        {
            _stop = false;
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Calling Stop before Start throws here because _thread is still null, whereas AForge's
        /// Stop does nothing when the device is not running.
        /// </summary>
        public void Stop()
        {
            _stop = true;
            _thread.Join();
        }

        private void Run()
        {
            for (int count = 0; !_stop; count++)
            {
                // VideoResolution must be set and a NewFrame handler attached, or this thread
                // throws; AForge checks for a handler before raising NewFrame.
                using (Bitmap frame = new Bitmap(VideoResolution.FrameSize.Width, VideoResolution.FrameSize.Height))
                {
                    using (Graphics graphics = Graphics.FromImage(frame))
                    {
                        graphics.Clear(Color.FromArgb(count * 5 % 256, 96, 160));
                        graphics.DrawString(_name + " " + count, SystemFonts.DefaultFont, Brushes.White, 10, 10);
                    }
                    NewFrame(this, new NewFrameEventArgs(frame));
                }
                Thread.Sleep(100);
            }
        }
    }
}
