/*
 * Start builds one HTTP request, adding a Basic Authorization header when Login is set, and hands
 * it to a background thread. That thread reads the response line by line: a Content-Length header
 * records the part size, and the blank line after it triggers reading that many bytes as one
 * image. Stop aborts the request, which makes the pending read fail, so the thread logs and ends.
 * Running reports whether that thread is still alive.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using GaldaRex.Gpl.Logging;

namespace GaldaRex.Gpl.Webcam
{
    /// <summary>Reads a camera's multipart MJPEG stream over HTTP on a background thread and raises NewFrame for each JPEG part.</summary>
    public class MJPEGSource
    {
        private Thread _thread;
        private HttpWebRequest _request;

        public event CameraEventHandler NewFrame;

        public string VideoSource { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public bool Running
        {
            get { return _thread != null && _thread.IsAlive; }
        }

        public void Start()
        {
            _request = (HttpWebRequest)WebRequest.Create(VideoSource);
            if (!String.IsNullOrEmpty(Login))
                _request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Login + ":" + Password));
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            // The request goes to the thread as its argument, so a later Start that replaces
            // _request leaves a running thread reading its own request.
            _thread.Start(_request);
        }

        public void Stop()
        {
            // Before any Start, _request is null and Stop does nothing.
            if (_request != null)
                _request.Abort();
        }

        private void Run(object state)
        {
            HttpWebRequest request = (HttpWebRequest)state;
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    BinaryReader reader = new BinaryReader(response.GetResponseStream());
                    int length = 0;
                    while (true)
                    {
                        string line = ReadLine(reader);
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        {
                            // 15 is the length of "Content-Length:". Int32.Parse accepts
                            // surrounding spaces, so "Content-Length: 1234" gives 1234.
                            length = Int32.Parse(line.Substring(15));
                        }
                        else if (line.Length == 0 && length > 0)
                        {
                            using (Bitmap bitmap = new Bitmap(new MemoryStream(reader.ReadBytes(length))))
                            {
                                // The bitmap is disposed as soon as the handlers return, so a
                                // handler that keeps the frame must copy it. A handler must be
                                // attached before frames arrive; without one this call throws and
                                // the loop ends in the catch.
                                NewFrame(this, new CameraEventArgs(bitmap));
                            }
                            length = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every way the stream ends lands here and is logged at info level: Stop's abort,
                // the end of the stream from ReadByte, or a bad image.
                DebugLog.LogInfo("MJPEGSource " + VideoSource + " ended: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads one byte at a time and widens each byte to a char until '\n', then drops a
        /// trailing '\r'.
        /// </summary>
        private static string ReadLine(BinaryReader reader)
        {
            StringBuilder line = new StringBuilder();
            char c;
            while ((c = (char)reader.ReadByte()) != '\n')
                line.Append(c);
            return line.ToString().TrimEnd('\r');
        }
    }
}
