/*
 * Event data carrying one frame bitmap from a camera, together with the handler delegate type for
 * such events.
 */
using System;
using System.Drawing;

namespace GaldaRex.Gpl.Webcam
{
    public delegate void CameraEventHandler(object sender, CameraEventArgs e);

    public class CameraEventArgs : EventArgs
    {
        public CameraEventArgs(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; private set; }
    }
}
