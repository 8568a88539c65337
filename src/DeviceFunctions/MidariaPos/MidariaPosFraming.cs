using System.IO;
using System.Text;
using System.Xml.Linq;

namespace GaldaRex.Hardware.DeviceFunctions.MidariaPos
{
    /// <summary>Frames a MidariaPos message: its length as a 4-byte little-endian integer, then the message as one UTF-8 XML element.</summary>
    public static class MidariaPosFraming
    {
        public static void Write(Stream stream, XElement message)
        {
            byte[] body = Encoding.UTF8.GetBytes(message.ToString(SaveOptions.DisableFormatting));
            var writer = new BinaryWriter(stream);
            // BinaryWriter writes the length as 4 little-endian bytes, then the body with no
            // terminator. The writer is not disposed, so the stream stays open.
            writer.Write(body.Length);
            writer.Write(body);
        }

        public static XElement Read(Stream stream)
        {
            var reader = new BinaryReader(stream);
            // ReadBytes returns fewer bytes if the stream ends before the prefixed length.
            return XElement.Parse(Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32())));
        }
    }
}
