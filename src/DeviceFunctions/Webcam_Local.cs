using System.Drawing;
using System.Windows.Forms;
using AForge.Video.DirectShow;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class Webcam_Local : Webcam
    {
        private readonly VideoCaptureDevice _camera;
        /// <summary>
        /// Video input devices are enumerated once, when the object is built.
        /// </summary>
        private readonly FilterInfoCollection _cameraCollection = new FilterInfoCollection(FilterCategory.VideoInputDevice);
        private PictureBox _pictureBox;

        public Webcam_Local(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
            : base(parent, posFunction, index, simulation)
        {
            // _camera stays null when no device name equals the connection string, and StartVideo
            // then returns false. If several devices match, the last one is kept.
            foreach (FilterInfo device in _cameraCollection)
            {
                //connect to camera with right name
                if (device.Name == parent.ConnectionString)
                {
                    _camera = new VideoCaptureDevice(device.MonikerString);
                    
                    //select maximum resolution
                    if (_camera.VideoCapabilities.Length > 0)
                        _camera.VideoResolution = _camera.VideoCapabilities[_camera.VideoCapabilities.Length - 1];

                    //save resolution for further use
                    if (_camera.VideoResolution != null)
                        Resolution = _camera.VideoResolution.FrameSize;

                    //subscribe to new frame received event
                    _camera.NewFrame += (sender, eventArgs) =>
                    {
                        //obtain captured bitmap
                        var bitmap = (Bitmap) eventArgs.Frame.Clone();

                        //assign the bitmap to the picture box on its own thread while the video runs, and release the frame it replaces
                        if (_pictureBox.IsHandleCreated)
                            _pictureBox.BeginInvoke(new MethodInvoker(() =>
                            {
                                // A frame queued before StopVideo is no longer shown once the
                                // camera has stopped.
                                if (!_camera.IsRunning)
                                    return;
                                // The same bitmap is also passed to OnFrameReceived. It is
                                // disposed here once the next frame replaces it.
                                Image previousFrame = _pictureBox.Image;
                                _pictureBox.Image = bitmap;
                                if (previousFrame != null)
                                    previousFrame.Dispose();
                            }));

                        //send the bitmap to the webcam form
                        OnFrameReceived(bitmap);
                    };
                }
            }
        }

        /// <summary>
        /// begins capturing a frame
        /// </summary>
        /// <param name="pictureBox"></param>
        public override bool StartVideo(PictureBox pictureBox)
        {
            //do nothing if camera was not initialized
            if (_camera == null)
                return false;

            //do nothing if video was already playing
            if (_camera.IsRunning)
                return true;

            //save pictureBox for further use
            _pictureBox = pictureBox;

            //start capture
            _camera.Start();
            // This returns true as soon as capture starts, without waiting for a frame. If already
            // running, the new pictureBox is ignored and the earlier one is kept.
            return true;
        }

        /// <summary>
        /// end capturing a frame
        /// </summary>
        public override void StopVideo()
        {
            //do nothing if camera is not capturing video
            if (_camera == null || !_camera.IsRunning)
                return;

            //stop capturing
            _camera.Stop();
        }

        /// <summary>
        /// returns the picture in the picture box
        /// </summary>
        /// <returns></returns>
        public override System.Drawing.Image CaptureScreen()
        {
            // The image is cloned so the caller's copy outlives the picture box image, which is
            // disposed on the next frame.
            return (System.Drawing.Image) _pictureBox.Image.Clone();
        }
    }
}
