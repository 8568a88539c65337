using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace GaldaRex.Gpl
{
    public static class ImageHelper
    {
        public static Image ConvertToJpeg(Image image)
        {
            int size;
            return ConvertToJpeg(image, out size);
        }

        /// <summary>The image as a JPEG; size is the number of bytes of the JPEG.</summary>
        public static Image ConvertToJpeg(Image image, out int size)
        {
            var stream = new MemoryStream();
            image.Save(stream, ImageFormat.Jpeg);
            size = (int)stream.Length;
            stream.Position = 0;
            return Image.FromStream(stream);
        }

        /// <summary>The image scaled down to fit width x height, keeping its proportions; the image itself when it fits.</summary>
        public static Image ResizeIfNeeded(Image image, int width, int height)
        {
            if (image.Width <= width && image.Height <= height)
                return image;
            double scale = System.Math.Min((double)width / image.Width, (double)height / image.Height);
            return new Bitmap(image, (int)(image.Width * scale), (int)(image.Height * scale));
        }
    }
}
