/*
 * Streams MJPEG video from a network camera over HTTP and fetches single JPEG stills from the same
 * host. The device connection string is split on ';' into host, optional login and optional
 * password. StartVideo lays a new PictureBox over the caller's box and starts the MJPEG source.
 * Each frame is shown in that overlay on its UI thread and also passed on through OnFrameReceived.
 * StopVideo removes the overlay and stops the stream, and CaptureScreen requests a still only
 * while the stream runs.
 */
using static GaldaRex.Model.PosFunctionConfig;
using GaldaRex.Gpl.Webcam;
using System.Drawing;
using GaldaRex.Gpl.Logging;
using System.Net;
using System;

namespace GaldaRex.Hardware.DeviceFunctions
{
  public class Webcam_Axis : Webcam
  {
    #region Private properties
    private System.Windows.Forms.PictureBox ActivePictureBox;
    private MJPEGSource _MJPEGSource = new MJPEGSource();
    /// <summary>
    /// Index 0 is the host, 1 the login and 2 the password; only the host is required.
    /// </summary>
    private String[] Setting = new String[] { };
    #endregion

    #region Constructors
    public Webcam_Axis(Device parent, PosFunctionEnum posFunction, Int32 index, Boolean simulation) :
      base(parent, posFunction, index, simulation)
    {
      Setting = Device.ConnectionString.Split(new Char[] { ';' });
      _MJPEGSource.NewFrame += new CameraEventHandler(HandleNewFrameEvent);
    }
    #endregion

    #region MJPEG video stream

    /// <summary>
    /// Invoke runs the display update on the overlay's thread and waits for it. A separate clone
    /// goes to OnFrameReceived, so the displayed frame and the passed-on frame are independent
    /// bitmaps. Any exception, including one from a frame arriving after StopVideo cleared the
    /// overlay, drops that frame.
    /// </summary>
    void HandleNewFrameEvent(object sender, CameraEventArgs e)
    {
      try
      {
        CameraEventHandler OnNewFrameDelegate = new CameraEventHandler(Source_NewFrame);
        ActivePictureBox.Invoke(OnNewFrameDelegate, sender, e);
        OnFrameReceived((Bitmap)e.Bitmap.Clone());  // To allow image capturing from the active video stream
      }
      catch
      {
      }
    }

    void Source_NewFrame(object sender, CameraEventArgs e)
    {
      try
      {
        if (ActivePictureBox != null)
        {
          // Clone is needed, otherwise the PictureBox tries to use the memorystream 
          Image previousFrame = ActivePictureBox.Image;
          // The old frame is disposed only after the new one is in place, so each frame frees its
          // predecessor.
          ActivePictureBox.Image = (System.Drawing.Bitmap)e.Bitmap.Clone();
          if (previousFrame != null)
            previousFrame.Dispose();
          if (!ActivePictureBox.Visible)
            ActivePictureBox.Visible = true;
        }
      }
      catch
      {
      }
    }

    public override Boolean StartVideo(System.Windows.Forms.PictureBox pictureBox)
    {
      return StartVideo(pictureBox.Height, pictureBox.Width, pictureBox.Handle.ToInt32());
    }

    public Boolean StartVideo(Int32 windowHeight, Int32 windowWidth, Int32 handle)
    {
      Boolean success = false;
      try
      {
        // The overlay is made a sibling of the given control with the same location and size and
        // brought to front, so frames cover that control rather than being drawn into it.
        System.Windows.Forms.Control ParentControl = System.Windows.Forms.Control.FromHandle(new IntPtr(handle));
        ActivePictureBox = new System.Windows.Forms.PictureBox();
        ActivePictureBox.Visible = true;
        ActivePictureBox.Parent = ParentControl.Parent;
        ActivePictureBox.Location = ParentControl.Location;
        ActivePictureBox.Size = ParentControl.Size;
        ActivePictureBox.BringToFront();
        ActivePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;

        // Credentials are reset on every start, so they come only from the current settings.
        _MJPEGSource.Login = String.Empty;
        _MJPEGSource.Password = String.Empty;
        if (Setting.Length > 1)
        {
          _MJPEGSource.Login = Setting[1];
          if (Setting.Length > 2)
          {
            _MJPEGSource.Password = Setting[2];
          }
        }
        _MJPEGSource.VideoSource = String.Format("http://{0}/axis-cgi/mjpg/video.cgi?resolution=640x480", Setting[0]);
        _MJPEGSource.Start();
        Status = WebcamStatusEnum.Capturing;
        success = true;
      }
      catch (Exception ex)
      {
        DebugLog.LogError("Webcam_Axis.StartVideo - exception occurred: " + ex.ToString());
      }
      return success;
    }

    public override void StopVideo()
    {
      if (ActivePictureBox != null)
      {
        ActivePictureBox.Visible = false;
        ActivePictureBox.Dispose();
        ActivePictureBox = null;
      }
      _MJPEGSource.Stop();
      Status = WebcamStatusEnum.Idle;
    }

    public override System.Drawing.Image CaptureScreen()
    {
      // A 1x1 bitmap is returned when not capturing or when the request fails; WebcamForm then
      // treats it as too small to crop.
      Image returnImage = new Bitmap(1, 1);
      if (Status == WebcamStatusEnum.Capturing && _MJPEGSource.Running)
      {
        try
        {
          HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format("http://{0}/axis-cgi/jpg/image.cgi?resolution=640x480", Setting[0]));
          // The request waits at most 5000 ms.
          request.Timeout = 5000;
          if (!String.IsNullOrEmpty(_MJPEGSource.Login))
            request.Credentials = new NetworkCredential(_MJPEGSource.Login, _MJPEGSource.Password);
          using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
          using (Image image = Image.FromStream(response.GetResponseStream()))
            returnImage = new Bitmap(image); // a copy, as the image reads from the response's stream
        }
        catch
        {
        }
      }
      return returnImage;
    }
    #endregion
  }
}
