/*
 * Lets the user take a still from a live webcam stream or load an image file, drag a selection
 * over it, and hand the cropped result back to the Webcam as JPEG. Open stores the desired size,
 * starts the video and shows the dialog modally. Capture or Import passes an image to
 * ShowCapturedImage, which fits the picture box to the image's shape and records hRes/vRes as
 * source pixels per displayed pixel. The mouse handlers build _selectionRect in box coordinates,
 * with its shape kept to the DesiredWidth:DesiredHeight ratio, and GetThumbNailBox scales it by
 * hRes/vRes to crop OriginalImage. _videoActive, _captured and _selectionActive decide which
 * actions each handler allows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Frontdesk;

namespace GaldaRex.Hardware.DeviceFunctions
{
  public class WebcamForm : GaldaRexForm
  {
    /// <summary>
    /// True only between a MouseDown on a shown image and the next MouseUp; MouseMove resizes the
    /// selection only while it is set.
    /// </summary>
    private bool _selectionActive = false;
    private bool _videoActive = false;
    /// <summary>
    /// Set by RefreshSelectedImage when the preview holds an image larger than 1x1; MouseDown needs
    /// it before a selection can start.
    /// </summary>
    private bool _captured = false;
    /// <summary>
    /// Kept in picture box client coordinates; while dragging up or left, Width or Height is
    /// negative. Rectangle.Empty means no selection, which Paint skips and GetThumbNailBox treats
    /// as the whole image.
    /// </summary>
    private Rectangle _selectionRect = Rectangle.Empty;
    private Webcam _webcam;
    /// <summary>
    /// Milliseconds left before the connection attempt is reported as failed; StartVideo sets it to
    /// 20000 and each timer tick subtracts the interval.
    /// </summary>
    private int _connectingCounter;
    /// <summary>
    /// Source-image pixels per displayed pixel, horizontally and vertically; ShowCapturedImage sets
    /// them and GetThumbNailBox multiplies the selection by them.
    /// </summary>
    double hRes = 1;
    double vRes = 1;

    private IContainer components;
    private Button buttonCapture;
    private Button buttonApply;
    private Button buttonCancel;
    private PictureBox pictureBoxSelectedImage;
    private Panel panelCapturedImagePanel;
    private System.Windows.Forms.Timer timerConnectingTimer;
    private Label labelResolution;
    private Label labelImageSize;
    private Button buttonImportImage;
    private OpenFileDialog fileDialogImportImage;
    private Button buttonStartVideo;
    private PictureBox pictureBoxCapturedImage;
    private Label labelConnectingInfo;

    public int DesiredWidth { get; set; }
    public int DesiredHeight { get; set; }
    /// <summary>
    /// Width-to-height ratio that the mouse selection is held to; for example, a desired size of
    /// 300x400 gives 0.75.
    /// </summary>
    public double Ratio { get { return ((double)DesiredWidth / (double)DesiredHeight); } }

    /// <summary>
    /// Full-resolution image last passed to ShowCapturedImage; crops come from it, not from the
    /// possibly downscaled bitmap on screen.
    /// </summary>
    private Image OriginalImage;

    public WebcamForm(Webcam webcam, String culture)
    {
      // Set before InitializeComponent and the resource lookups below, so the texts are resolved
      // in the requested culture.
      System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
      _webcam = webcam;
      // The handler sets the culture again because it runs on whichever thread raises OnFrame. The
      // first frame stops the connecting countdown and replaces the connecting text.
      _webcam.OnFrame += delegate(Image frame)
      {
        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
        timerConnectingTimer.Enabled = false;
        SetControlText(labelConnectingInfo, Model.Resources.GaldaRexResource.Resource("WebCamCapturing"));
      };
      InitializeComponent();
      // In simulation mode the capture button starts disabled.
      if (_webcam.SimulationMode)
      {
        EnableControl(buttonCapture, false);
      }
      this.Text = Model.Resources.GaldaRexResource.Resource("Webcam");
      buttonImportImage.Text = Model.Resources.GaldaRexResource.Resource("ImportImage");
      buttonCancel.Text = Model.Resources.GaldaRexResource.Resource("Cancel");
      buttonCapture.Text = Model.Resources.GaldaRexResource.Resource("Capture");
      buttonStartVideo.Text = Model.Resources.GaldaRexResource.Resource("StartVideo");
      labelConnectingInfo.Text = Model.Resources.GaldaRexResource.Resource("ConnectingToWebcam");
      buttonApply.Text = Model.Resources.GaldaRexResource.Resource("Apply");
    }



    private void buttonCapture_Click(object sender, EventArgs e)
    {
      // Capture acts only while the stream runs; the webcam's still becomes the working image.
      if (_videoActive)
        ShowCapturedImage(_webcam.CaptureScreen());
    }

    private void buttonStartVideo_Click(object sender, EventArgs e)
    {
      StartVideo();
    }

    private void buttonImportImage_Click(object sender, EventArgs e)
    {
      if (fileDialogImportImage.ShowDialog() == DialogResult.OK)
      {
        try
        {
          // The old selection is cleared first so the new image starts uncropped. Any file that
          // Bitmap cannot open ends in the error box instead.
          _selectionActive = false;
          _selectionRect = Rectangle.Empty;
          var image = new Bitmap(fileDialogImportImage.FileName);
          ShowCapturedImage(image);
        }
        catch
        {
          GaldaRexMessageBox.Show(Model.Resources.GaldaRexResource.Resource("ThisFileDoesNotContainAnImage"),
                                Model.Resources.GaldaRexResource.Resource("Error"), MessageBoxIcon.Error);
        }
      }
    }


    private void pictureBoxCapturedImage_MouseDown(object sender, MouseEventArgs e)
    {
      // A selection can only start once an image is shown and the live video is stopped.
      if (_captured)
      {
        if (_videoActive == false)
        {
          _selectionActive = true;
          _selectionRect = new Rectangle(e.Location, new Size(0, 0));
        }
      }
    }

    private void pictureBoxCapturedImage_MouseMove(object sender, MouseEventArgs e)
    {
      if (_selectionActive)
      {
        // The size is the mouse offset from the anchor point and may be negative.
        // CheckPictureConstraints then forces the ratio and keeps the far corner inside the box.
        _selectionRect.Size = new Size(e.Location.X - _selectionRect.X, e.Location.Y - _selectionRect.Y);
        _selectionRect = CheckPictureConstraints(pictureBoxCapturedImage, _selectionRect, (float)this.Ratio);
        pictureBoxCapturedImage.Invalidate();
      }
    }

    private void pictureBoxCapturedImage_MouseUp(object sender, MouseEventArgs e)
    {
      if (_selectionActive)
      {
        // Normalized so Width and Height are positive. A release that leaves either side at 2 px
        // or less counts as a click and resets the preview to the whole displayed image.
        _selectionRect = NormalizeRectangle(_selectionRect);
        if (_selectionRect.Width > 2 && _selectionRect.Height > 2)
        {
          pictureBoxSelectedImage.Image = GetThumbNailBox();        
        }
        else
        {
          _selectionRect = Rectangle.Empty;
          pictureBoxSelectedImage.Image = pictureBoxCapturedImage.Image;
        }
        RefreshSelectedImage();
        pictureBoxCapturedImage.Invalidate();

        _selectionActive = false;
        // Apply is enabled after every release, including the reset case.
        EnableControl(buttonApply, true);
      }
    }


    private void pictureBoxCapturedImage_Paint(object sender, PaintEventArgs e)     
    {
      // The rectangle is normalized before drawing, so a drag up or left is drawn with positive
      // width and height.
      if (_selectionRect != Rectangle.Empty)
      {
        using (Pen pen = new Pen(Brushes.Red, 1.0F))
        {
          pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
          e.Graphics.DrawRectangle(pen, NormalizeRectangle(_selectionRect));
        }
      }
    }

    /// <summary>
    /// The stream and the countdown are stopped before the form is disposed, whichever way it
    /// closes.
    /// </summary>
    private void WebcamForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (this._videoActive)
      {
        _webcam.StopVideo();

        this.timerConnectingTimer.Enabled = false;
        this._videoActive = false;
      }
      this.Dispose();
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {

      this.Close();
    }

    /// <summary>
    /// Maps the selection to source pixels. For example, a 1280x960 image shown in a 640x480 box
    /// gives hRes = vRes = 2, so selection (10,20,100,75) crops (20,40,200,150). Without a
    /// selection it returns OriginalImage itself. Convert.ToInt32 rounds halves to the nearest even
    /// integer.
    /// </summary>
    private Image GetThumbNailBox()
    {
      Image ScaledImage = OriginalImage;

      // Images of 1 px in either direction are returned uncropped. This covers the 1x1 bitmap that
      // Webcam_Axis.CaptureScreen returns when it gets no still.
      if (_selectionRect != Rectangle.Empty && OriginalImage.Height > 1 && OriginalImage.Width > 1)
      {

        Rectangle cloneRect = new Rectangle(Convert.ToInt32(_selectionRect.Left * hRes),
                                            Convert.ToInt32(_selectionRect.Top * vRes),
                                            Convert.ToInt32(_selectionRect.Width * hRes),
                                            Convert.ToInt32(_selectionRect.Height * vRes));

        Bitmap CroppedBitmap = new Bitmap(cloneRect.Width, cloneRect.Height);

        Graphics g = Graphics.FromImage(CroppedBitmap);
        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

        // The target is cleared to transparent before the copy, so areas the source rectangle does
        // not cover stay transparent.
        g.SetClip(new Rectangle(0, 0, cloneRect.Width, cloneRect.Height));
        g.Clear(Color.Transparent);
        g.ResetClip();

        // Copies the source rectangle, measured in pixels, to the top-left corner at its own size.
        g.DrawImage(OriginalImage, 0, 0, cloneRect, GraphicsUnit.Pixel);

        // The crop goes through a JPEG round trip, so the result already carries JPEG compression.
        // The copy is needed because a Bitmap made from a stream keeps reading from it, and the
        // stream is disposed next.
        MemoryStream ms = new MemoryStream();
        CroppedBitmap.Save(ms, ImageFormat.Jpeg);
        using (Bitmap jpegBitmap = new Bitmap(ms))
          ScaledImage = new Bitmap(jpegBitmap); // a copy, as jpegBitmap reads from ms
        ms.Dispose();
        CroppedBitmap.Dispose();
        g.Dispose();
      }
      

      return ScaledImage;
    }

    private void buttonApply_Click(object sender, EventArgs e)
    {
      // The crop is taken from the full-resolution original, converted to JPEG and handed to the
      // webcam. Close then runs FormClosing.
      Image bitmap = GetThumbNailBox();
      _webcam.NotifyImageCaptured(ImageHelper.ConvertToJpeg(bitmap));
      Close();
    }

    private void timerConnectingTimer_Tick(object sender, EventArgs e)
    {
      // With a 20000 ms budget and an 800 ms interval, ticks 1 to 24 each add a dot. On tick 25
      // the counter reaches 0 and the failure text replaces the label.
      _connectingCounter -= timerConnectingTimer.Interval;
      if (_connectingCounter <= 0)
      {
        timerConnectingTimer.Enabled = false;
        labelConnectingInfo.Text = Model.Resources.GaldaRexResource.Resource("ConnectionToCameraFailed");
      }
      else
      {
        labelConnectingInfo.Text += ".";
      }
    }
    delegate void EnableControlDelegate(Control control, bool enable);



    /// <summary>
    /// Marshals to the control's thread with a synchronous Invoke, so the caller waits until the
    /// change is applied.
    /// </summary>
    private void EnableControl(Control control, bool enable)
    {
      if (control.InvokeRequired)
      {
        control.Invoke(new EnableControlDelegate(EnableControl), control, enable);
      }
      else
      {
        control.Enabled = enable;
      }
    }

    delegate void SetControlTextDelegate(Control control, string text);



    /// <summary>
    /// Unlike EnableControl, this uses BeginInvoke, so a caller on another thread does not wait for
    /// the text to change.
    /// </summary>
    private void SetControlText(Control control, string text)
    {
      if (control.InvokeRequired)
      {
        control.BeginInvoke(new SetControlTextDelegate(SetControlText), control, text);
      }
      else
      {
        control.Text = text;
      }
    }

    /// <summary>
    /// Keeps the preview box at its fixed width and sets its height to the image's aspect ratio,
    /// placing it 6 px above the resolution label. It shows the pixel size and the JPEG size in
    /// whole KiB; for example, 150000 bytes shows as 146 kB. With no image, or one of 1 px or less,
    /// it hides the preview, clears the labels, clears _captured and disables Apply.
    /// </summary>
    private void RefreshSelectedImage()
    {
      if ((pictureBoxSelectedImage.Image != null) && (pictureBoxSelectedImage.Image.Width > 1) && (pictureBoxSelectedImage.Image.Height > 1))
      {
        pictureBoxSelectedImage.Height = pictureBoxSelectedImage.Width * pictureBoxSelectedImage.Image.Height / pictureBoxSelectedImage.Image.Width;
        pictureBoxSelectedImage.Top = labelResolution.Top - pictureBoxSelectedImage.Height - 6;
        pictureBoxSelectedImage.Visible = true;
        labelResolution.Text = String.Format("{0}x{1}", pictureBoxSelectedImage.Image.Width, pictureBoxSelectedImage.Image.Height);
        Int32 size = 0;
        ImageHelper.ConvertToJpeg(pictureBoxSelectedImage.Image, out size);
        labelImageSize.Text = String.Format("{0} kB", size / 1024);
        _captured = true;
      }
      else
      {
        _captured = false;
        pictureBoxSelectedImage.Visible = false;
        labelImageSize.Text = String.Empty;
        labelResolution.Text = String.Empty;
        this.EnableControl(buttonApply, false);
      }
    }

    /// <summary>
    /// Moves the origin to the opposite corner for each negative side; for example, X=100 with
    /// Width=-30 becomes X=70 with Width=30.
    /// </summary>
    private Rectangle NormalizeRectangle(Rectangle rect)
    {
      if (rect.Width < 0)
      {
        rect.X += rect.Width;
        rect.Width *= -1;
      }
      if (rect.Height < 0)
      {
        rect.Y += rect.Height;
        rect.Height *= -1;
      }
      return rect;
    }

    /// <summary>
    /// First grows the shorter side to fit the ratio. For example, ratio 0.75 with a 30x100 drag
    /// gives 30/0.75 = 40 &lt; 100, so Width becomes 75. It then clamps the horizontal extent to
    /// the box and recomputes Height, then does the same vertically and recomputes Width. A side
    /// dragged to exactly 0 stays 0 because Math.Sign(0) is 0.
    /// </summary>
    private Rectangle CheckPictureConstraints(PictureBox pictureBox, Rectangle rect, float ratio)
    {
      if ((Math.Abs(rect.Width) / ratio) < (Math.Abs(rect.Height)))
      {
        rect.Width = (int)(Math.Abs(rect.Height) * ratio) * Math.Sign(rect.Width);
      }
      else
      {
        rect.Height = (int)(Math.Abs(rect.Width) / ratio) * Math.Sign(rect.Height);
      }

      if ((rect.X + rect.Width) < 0)
      {
        rect.Width = (rect.X * -1);
        rect.Height = (int)(Math.Abs(rect.Width) / ratio) * Math.Sign(rect.Height);
      }
      else if ((rect.X + rect.Width) > pictureBox.Width - 1)
      {
        rect.Width = pictureBox.Width - rect.X - 1;
        rect.Height = (int)(Math.Abs(rect.Width) / ratio) * Math.Sign(rect.Height);
      }

      if ((rect.Y + rect.Height) < 0)
      {
        rect.Height = (rect.Y * -1);
        rect.Width = (int)(Math.Abs(rect.Height) * ratio) * Math.Sign(rect.Width);
      }
      else if ((rect.Y + rect.Height) > pictureBox.Height - 1)
      {
        rect.Height = pictureBox.Height - rect.Y - 1;
        rect.Width = (int)(Math.Abs(rect.Height) * ratio) * Math.Sign(rect.Width);
      }

      return rect;
    }

    /// <summary>
    /// Sizes the picture box to the image's shape inside the panel area and centres it.
    /// </summary>
    private void ShowCapturedImage(Image SelectedImage)
    {
      OriginalImage = SelectedImage;

      hRes = OriginalImage.Width * 1d / pictureBoxCapturedImage.Width;
      vRes = OriginalImage.Height * 1d / pictureBoxCapturedImage.Height;

      double imageRatio = (double)OriginalImage.Width / (double)OriginalImage.Height;
      double boxRatio = (double)pictureBoxCapturedImage.Width / (double)pictureBoxCapturedImage.Height;

      if (imageRatio != boxRatio)
      {
        double scale = Math.Log(imageRatio, boxRatio);
        hRes = scale;
        vRes = scale;

      }
      else
      {
        hRes = OriginalImage.Width / (double)pictureBoxCapturedImage.Width;
        vRes = OriginalImage.Height / (double)pictureBoxCapturedImage.Height;
      }
            
      int h, w;
      // Docking to Fill briefly yields the panel's available client size in w and h before the box
      // is undocked and sized by hand.
      pictureBoxCapturedImage.Dock = DockStyle.Fill;
      h = pictureBoxCapturedImage.Height;
      w = pictureBoxCapturedImage.Width;
      pictureBoxCapturedImage.Dock = DockStyle.None;
      // True when the area is relatively wider than the image. For example, an 800x400 image in a
      // 640x480 area gives 256000 versus 384000, so the else branch runs: width 640, height 320
      // and top (480-320)/2 = 80.
      if (w * SelectedImage.Height > SelectedImage.Width * h)
      {
        pictureBoxCapturedImage.Top = 0;
        pictureBoxCapturedImage.Height = h;
        pictureBoxCapturedImage.Width = SelectedImage.Width * h / SelectedImage.Height;
        pictureBoxCapturedImage.Left = (w - pictureBoxCapturedImage.Width) / 2;
      }
      else
      {
        pictureBoxCapturedImage.Left = 0;
        pictureBoxCapturedImage.Width = w;
        pictureBoxCapturedImage.Height = SelectedImage.Height * w / SelectedImage.Width;
        pictureBoxCapturedImage.Top = (h - pictureBoxCapturedImage.Height) / 2;
      }
      // These are the values GetThumbNailBox uses; in the 800x400 example both are 800/640 = 1.25.
      hRes = OriginalImage.Width / (double)pictureBoxCapturedImage.Width;
      vRes = OriginalImage.Height / (double)pictureBoxCapturedImage.Height;

      pictureBoxCapturedImage.SizeMode = PictureBoxSizeMode.StretchImage;
      // Larger images get a downscaled display bitmap, while smaller ones are stretched by
      // StretchImage; OriginalImage still holds the full image.
      if (SelectedImage.Height > h || SelectedImage.Width > w)
        pictureBoxCapturedImage.Image = new Bitmap(SelectedImage, new Size(pictureBoxCapturedImage.Width, pictureBoxCapturedImage.Height));
      else
        pictureBoxCapturedImage.Image = SelectedImage;

      pictureBoxSelectedImage.Image = ImageHelper.ResizeIfNeeded(pictureBoxCapturedImage.Image, this.DesiredWidth, this.DesiredHeight);

      pictureBoxCapturedImage.BringToFront();
      RefreshSelectedImage();
      EnableControl(buttonStartVideo, true);
      EnableControl(buttonCapture, false);

      // Showing a still ends the live stream, which in turn lets MouseDown start a selection.
      if (_videoActive)
      {
        _webcam.StopVideo();
        timerConnectingTimer.Enabled = false;
        _videoActive = false;
      }
      SetControlText(labelConnectingInfo, Model.Resources.GaldaRexResource.Resource("UseMouseToCutOutPicture"));
    }

    /// <summary>
    /// Switches back to live mode: it clears the preview and selection, docks the box to fill the
    /// panel and starts a 20-second countdown. If the webcam fails to start, it is stopped and
    /// _videoActive stays false.
    /// </summary>
    public void StartVideo()
    {
      if (!_videoActive)
      {
        pictureBoxCapturedImage.Dock = DockStyle.Fill;
        pictureBoxSelectedImage.Image = null;
        this.RefreshSelectedImage();
        _selectionActive = false;
        _selectionRect = Rectangle.Empty;
        pictureBoxCapturedImage.Image = null;
        _connectingCounter = 20000;
        pictureBoxCapturedImage.SizeMode = PictureBoxSizeMode.CenterImage;
        EnableControl(buttonStartVideo, false);
        EnableControl(buttonCapture, true);
        EnableControl(buttonApply, false);

        if (_webcam.StartVideo(pictureBoxCapturedImage))
        {
          labelConnectingInfo.Text = Model.Resources.GaldaRexResource.Resource("ConnectingToWebcam");
          timerConnectingTimer.Enabled = true;
          _videoActive = true;
        }
        else
        {
          labelConnectingInfo.Text = Model.Resources.GaldaRexResource.Resource("ConnectionToCameraFailed");
          _webcam.StopVideo();
        }
      }
    }

    /// <summary>
    /// Stores the size used by Ratio and the preview. Only when the form is not already visible
    /// does it start the video and block in ShowDialog until the form closes.
    /// </summary>
    public void Open(Int32 width, Int32 height)
    {
      this.DesiredWidth = width;
      this.DesiredHeight = height;
      if (!this.Visible)
      {
        this.StartVideo();
        this.ShowDialog();
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the controls. The captured-image box sits inside the bordered panel, and the timer's
    /// 800 ms interval paces the connecting countdown.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(WebcamForm));
      this.buttonCapture = new Button();
      this.buttonApply = new Button();
      this.buttonCancel = new Button();
      this.pictureBoxSelectedImage = new PictureBox();
      this.panelCapturedImagePanel = new Panel();
      this.timerConnectingTimer = new System.Windows.Forms.Timer(this.components);
      this.labelResolution = new Label();
      this.labelImageSize = new Label();
      this.buttonImportImage = new Button();
      this.fileDialogImportImage = new OpenFileDialog();
      this.buttonStartVideo = new Button();
      this.pictureBoxCapturedImage = new PictureBox();
      this.labelConnectingInfo = new Label();
      ((ISupportInitialize)(this.pictureBoxSelectedImage)).BeginInit();
      this.panelCapturedImagePanel.SuspendLayout();
      ((ISupportInitialize)(this.pictureBoxCapturedImage)).BeginInit();
      this.SuspendLayout();
      // 
      // buttonCapture
      // 
      this.buttonCapture.Font = new Font("Calibri", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.buttonCapture.Location = new Point(656, 41);
      this.buttonCapture.Name = "buttonCapture";
      this.buttonCapture.Size = new Size(100, 23);
      this.buttonCapture.TabIndex = 2;
      this.buttonCapture.Text = "<take photo>";
      this.buttonCapture.UseVisualStyleBackColor = true;
      this.buttonCapture.Click += new EventHandler(this.buttonCapture_Click);
      // 
      // buttonApply
      // 
      this.buttonApply.Enabled = false;
      this.buttonApply.Font = new Font("Calibri", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.buttonApply.Location = new Point(656, 442);
      this.buttonApply.Name = "buttonApply";
      this.buttonApply.Size = new Size(100, 23);
      this.buttonApply.TabIndex = 4;
      this.buttonApply.Text = "<apply>";
      this.buttonApply.UseVisualStyleBackColor = true;
      this.buttonApply.Click += new EventHandler(this.buttonApply_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.Font = new Font("Calibri", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.buttonCancel.Location = new Point(656, 472);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new Size(100, 23);
      this.buttonCancel.TabIndex = 5;
      this.buttonCancel.Text = "<cancel>";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
      // 
      // pictureBoxSelectedImage
      // 
      this.pictureBoxSelectedImage.Location = new Point(657, 354);
      this.pictureBoxSelectedImage.Name = "pictureBoxSelectedImage";
      this.pictureBoxSelectedImage.Size = new Size(99, 50);
      this.pictureBoxSelectedImage.SizeMode = PictureBoxSizeMode.StretchImage;
      this.pictureBoxSelectedImage.TabIndex = 6;
      this.pictureBoxSelectedImage.TabStop = false;
      // 
      // panelCapturedImagePanel
      // 
      this.panelCapturedImagePanel.BorderStyle = BorderStyle.Fixed3D;
      this.panelCapturedImagePanel.Controls.Add(this.pictureBoxCapturedImage);
      this.panelCapturedImagePanel.Location = new Point(7, 12);
      this.panelCapturedImagePanel.Name = "panelCapturedImagePanel";
      this.panelCapturedImagePanel.Size = new Size(644, 484);
      this.panelCapturedImagePanel.TabIndex = 7;
      // 
      // timerConnectingTimer
      // 
      this.timerConnectingTimer.Interval = 800;
      this.timerConnectingTimer.Tick += new EventHandler(this.timerConnectingTimer_Tick);
      // 
      // labelResolution
      // 
      this.labelResolution.Font = new Font("Calibri", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.labelResolution.Location = new Point(657, 407);
      this.labelResolution.Name = "labelResolution";
      this.labelResolution.Size = new Size(100, 13);
      this.labelResolution.TabIndex = 8;
      // 
      // labelImageSize
      // 
      this.labelImageSize.Font = new Font("Calibri", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.labelImageSize.Location = new Point(657, 421);
      this.labelImageSize.Name = "labelImageSize";
      this.labelImageSize.Size = new Size(100, 14);
      this.labelImageSize.TabIndex = 9;
      // 
      // buttonImportImage
      // 
      this.buttonImportImage.Font = new Font("Calibri", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.buttonImportImage.Location = new Point(657, 99);
      this.buttonImportImage.Name = "buttonImportImage";
      this.buttonImportImage.Size = new Size(100, 23);
      this.buttonImportImage.TabIndex = 10;
      this.buttonImportImage.Text = "<import image>";
      this.buttonImportImage.UseVisualStyleBackColor = true;
      this.buttonImportImage.Click += new EventHandler(this.buttonImportImage_Click);
      // 
      // fileDialogImportImage
      // 
      this.fileDialogImportImage.AddExtension = false;
      this.fileDialogImportImage.DefaultExt = "*.jpg";
      this.fileDialogImportImage.Filter = "Bitmap|*.bmp|All Files|*.*";
      this.fileDialogImportImage.FilterIndex = 2;
      // 
      // buttonStartVideo
      // 
      this.buttonStartVideo.Font = new Font("Calibri", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.buttonStartVideo.Location = new Point(655, 12);
      this.buttonStartVideo.Name = "buttonStartVideo";
      this.buttonStartVideo.Size = new Size(100, 23);
      this.buttonStartVideo.TabIndex = 11;
      this.buttonStartVideo.Text = "<start video>";
      this.buttonStartVideo.UseVisualStyleBackColor = true;
      this.buttonStartVideo.Click += new EventHandler(this.buttonStartVideo_Click);
      // 
      // pictureBoxCapturedImage
      // 
      this.pictureBoxCapturedImage.Location = new Point(0, 0);
      this.pictureBoxCapturedImage.Name = "pictureBoxCapturedImage";
      this.pictureBoxCapturedImage.Size = new Size(640, 480);
      this.pictureBoxCapturedImage.SizeMode = PictureBoxSizeMode.AutoSize;
      this.pictureBoxCapturedImage.TabIndex = 1;
      this.pictureBoxCapturedImage.TabStop = false;
      this.pictureBoxCapturedImage.Paint += new PaintEventHandler(this.pictureBoxCapturedImage_Paint);
      this.pictureBoxCapturedImage.MouseDown += new MouseEventHandler(this.pictureBoxCapturedImage_MouseDown);
      this.pictureBoxCapturedImage.MouseMove += new MouseEventHandler(this.pictureBoxCapturedImage_MouseMove);
      this.pictureBoxCapturedImage.MouseUp += new MouseEventHandler(this.pictureBoxCapturedImage_MouseUp);
      // 
      // labelConnectingInfo
      // 
      this.labelConnectingInfo.AutoSize = true;
      this.labelConnectingInfo.Location = new Point(6, 499);
      this.labelConnectingInfo.Name = "labelConnectingInfo";
      this.labelConnectingInfo.Size = new Size(35, 13);
      this.labelConnectingInfo.TabIndex = 12;
      this.labelConnectingInfo.Text = "label1";
      // 
      // WebcamForm
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(767, 539);
      this.Controls.Add(this.labelConnectingInfo);
      this.Controls.Add(this.buttonStartVideo);
      this.Controls.Add(this.buttonImportImage);
      this.Controls.Add(this.labelImageSize);
      this.Controls.Add(this.labelResolution);
      this.Controls.Add(this.panelCapturedImagePanel);
      this.Controls.Add(this.pictureBoxSelectedImage);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonApply);
      this.Controls.Add(this.buttonCapture);
      this.FormBorderStyle = FormBorderStyle.FixedSingle;
      this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "WebcamForm";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "<webcam>";
      this.FormClosing += new FormClosingEventHandler(this.WebcamForm_FormClosing);
      ((ISupportInitialize)(this.pictureBoxSelectedImage)).EndInit();
      this.panelCapturedImagePanel.ResumeLayout(false);
      this.panelCapturedImagePanel.PerformLayout();
      ((ISupportInitialize)(this.pictureBoxCapturedImage)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
