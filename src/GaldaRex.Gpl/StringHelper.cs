/*
 * Small stateless helpers used across the library: regex matching that treats null input as no
 * match, hex formatting of bytes, word wrapping, UTF-8 decoding of Base64, enum conversion from a
 * byte, a membership test, XML serialization to a string, and creation of a named temp folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GaldaRex.Gpl
{
    public static class StringHelper
    {
        public static bool Matches(string input, string pattern, bool ignoreCase)
        {
            // A pattern without ^ and $ may match anywhere in the input, so the pattern "ab"
            // matches "cabd".
            return input != null && Regex.IsMatch(input, pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        public static string GetHexStringFromBytes(byte[] bytes)
        {
            return GetHexStringFromBytes(bytes, "", "");
        }

        public static string GetHexStringFromBytes(byte[] bytes, string separator, string prefix)
        {
            // Each byte becomes two uppercase hex digits after the prefix, joined by separator:
            // {0x0A, 0xFF} with " " and "0x" gives "0x0A 0xFF". Null gives an empty string.
            return bytes == null ? string.Empty : string.Join(separator, bytes.Select(b => prefix + b.ToString("X2")));
        }

        /// <summary>Wraps the text into lines of at most width characters, breaking at spaces where it can.</summary>
        public static string[] WordWrap(string text, int width)
        {
            var lines = new List<string>();
            var line = string.Empty;
            foreach (var word in text.Split(' ').Where(w => w.Length > 0))
            {
                var rest = word;
                // A word that would push the current line past width closes that line first; the 1
                // counts the joining space.
                if (line.Length > 0 && line.Length + 1 + rest.Length > width)
                {
                    lines.Add(line);
                    line = string.Empty;
                }
                // A word longer than width is cut into width-sized lines, and its remainder
                // continues the line. With width 5, "ab cdefghijk" gives "ab", "cdefg", "hijk".
                while (rest.Length > width)
                {
                    lines.Add(rest.Substring(0, width));
                    rest = rest.Substring(width);
                }
                line = line.Length > 0 ? line + " " + rest : rest;
            }
            // The last line is always added, so empty or all-space text gives one empty line.
            lines.Add(line);
            return lines.ToArray();
        }

        public static string FromBase64String(string base64)
        {
            // Input that is not valid Base64 throws FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }

    public static class EnumHelper
    {
        public static T ByteToEnum<T>(byte value) where T : struct
        {
            // Enum.ToObject accepts values no member defines, so byte 9 gives (T)9 even when T has
            // no member with that value.
            return (T)Enum.ToObject(typeof(T), value);
        }
    }

    public static class ObjectExtensions
    {
        /// <summary>True when the value is one of the given values.</summary>
        public static bool In<T>(this T value, params T[] values)
        {
            // Uses the type's default equality, so 3.In(1, 2, 3) is true.
            return values.Contains(value);
        }
    }

    public static class SerializationHelper
    {
        public static string Serialize(object value)
        {
            using (var writer = new System.IO.StringWriter())
            {
                // The serializer uses the object's runtime type, so a derived object serializes
                // with its own members. Written through a StringWriter, the XML declaration names
                // utf-16.
                new System.Xml.Serialization.XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }

    public static class FileSystemHelper
    {
        /// <summary>A folder with the given name under the system's temp folder, created when missing.</summary>
        public static string GetTempFolder(string name)
        {
            // CreateDirectory returns the existing folder without error when it is already there.
            return System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), name)).FullName;
        }
    }
}
