// Stand-in for an Axis network camera: an HTTP server on 127.0.0.1:<port> serving /axis-cgi/mjpg/video.cgi (multipart MJPEG) and /axis-cgi/jpg/image.cgi (one JPEG) of generated frames; given a user and password it refuses requests without them or with other credentials. Not Axis's code.
// Usage: mono AxisCamera.exe <port> [user password]
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace AxisCamera
{
    public static class Program
    {
        private static int _count;

        public static void Main(string[] args)
        {
            string credentials = args.Length > 2 ? "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[1] + ":" + args[2])) : null;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("AxisCamera: listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(state => Serve(context, credentials));
            }
        }

        private static void Serve(HttpListenerContext context, string credentials)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string authorization = context.Request.Headers["Authorization"];
                // Only resolution is read from the query, defaulting to 640x480. VAPIX parameters
                // such as fps or compression, which an Axis camera honours, are ignored.
                string[] resolution = (context.Request.QueryString["resolution"] ?? "640x480").Split('x');
                Size size = new Size(Int32.Parse(resolution[0]), Int32.Parse(resolution[1]));
                Console.WriteLine("AxisCamera: " + context.Request.Url.PathAndQuery + (authorization == null ? "" : " with credentials"));
                // With no user given, every request is served. Otherwise the whole Authorization
                // header must equal the precomputed Basic value, so Digest authentication, which
                // Axis cameras also accept, is refused.
                if (credentials != null && authorization != credentials)
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"AXIS\"");
                }
                else if (context.Request.Url.AbsolutePath == "/axis-cgi/jpg/image.cgi")
                {
                    byte[] jpeg = Frame(size);
                    response.ContentType = "image/jpeg";
                    response.ContentLength64 = jpeg.Length;
                    response.OutputStream.Write(jpeg, 0, jpeg.Length);
                }
                else if (context.Request.Url.AbsolutePath == "/axis-cgi/mjpg/video.cgi")
                {
                    response.ContentType = "multipart/x-mixed-replace; boundary=myboundary";
                    while (true)
                    {
                        byte[] jpeg = Frame(size);
                        byte[] header = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                        response.OutputStream.Write(header, 0, header.Length);
                        response.OutputStream.Write(jpeg, 0, jpeg.Length);
                        response.OutputStream.Write(new byte[] { 13, 10 }, 0, 2);
                        response.OutputStream.Flush();
                        // Frames are sent roughly every 100 ms whatever the client asks for.
                        Thread.Sleep(100);
                    }
                }
                else
                {
                    response.StatusCode = 404;
                }
                response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("AxisCamera: " + ex.Message);
            }
        }

        private static byte[] Frame(Size size)
        {
            int count = Interlocked.Increment(ref _count);
            using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(count * 5 % 256, 160, 96));
                graphics.DrawString("AXIS " + count, SystemFonts.DefaultFont, Brushes.White, 10, 10);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
