// Stand-in for an Epson ePOS-Print printer: an HTTP server on 127.0.0.1:<port> that answers POST /cgi-bin/epos/service.cgi with an ePOS-Print response and prints the text, barcode and cut elements it received. The words paperout, papernearend and coveropen after the port set the status bits it reports (paper out and cover open refuse to print). Not Epson's code.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace EposPrinter
{
    internal static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Epos = "http://www.epson-pos.com/schemas/2011/03/epos-print";

        private static void Main(string[] args)
        {
            // The status is set once from the arguments and never changes. With both paperout and
            // coveropen, the paper-out code wins because it is set last.
            uint status = 0;
            string code = string.Empty;
            if (args.Contains("coveropen"))
            {
                status |= 0x00000020;
                code = "EPTR_COVER_OPEN";
            }
            if (args.Contains("papernearend"))
            {
                status |= 0x00020000;
            }
            if (args.Contains("paperout"))
            {
                status |= 0x00080000;
                code = "EPTR_REC_EMPTY";
            }
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/cgi-bin/epos/", int.Parse(args[0])));
            listener.Start();
            while (true)
            {
                var context = listener.GetContext();
                if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/cgi-bin/epos/service.cgi")
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }
                var print = XDocument.Load(context.Request.InputStream, LoadOptions.PreserveWhitespace).Descendants(Epos + "epos-print").Single();
                bool success = code == string.Empty;
                if (success)
                {
                    // Only text, barcode and cut elements are printed. Others that an ePOS-Print
                    // printer carries out, such as feed or image, are skipped without error.
                    foreach (var element in print.Elements())
                    {
                        if (element.Name == Epos + "text")
                            Console.Write(element.Value);
                        else if (element.Name == Epos + "barcode")
                            Console.WriteLine("[barcode {0}] {1}", (string)element.Attribute("type"), element.Value);
                        else if (element.Name == Epos + "cut")
                            Console.WriteLine("-------- cut ({0}) --------", (string)element.Attribute("type"));
                    }
                }
                else if (print.HasElements)
                {
                    Console.WriteLine("refused: " + code);
                }
                var answer = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                    new XElement(Soap + "Body", new XElement(Epos + "response", new XAttribute("success", success ? "true" : "false"), new XAttribute("code", code), new XAttribute("status", status)))));
                var bytes = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
