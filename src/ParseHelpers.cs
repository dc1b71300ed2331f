/*
 * String extensions that turn text into a stream and deserialize it, either as XML with
 * XmlSerializer or as JSON with a shared JavaScriptSerializer.
 */
using System.IO;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace SMSPanel.Common
{
    public static class ParseHelpers
    {
        static JavaScriptSerializer json;

        static JavaScriptSerializer JSON
        {
            get
            {
                // Created on first use and reused for later JSON parses.
                return json ?? (json = new JavaScriptSerializer());
            }
        }
         
        public static Stream ToStream(this string @this)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(@this);
            writer.Flush();
            // Rewinds so readers start at the first byte. The writer is left undisposed because
            // disposing it would close the stream.
            stream.Position = 0;
            return stream;
        }

        public static T ParseXML<T>(this string @this) where T : class
        {
            // Trimming removes leading whitespace, which would otherwise sit before the XML
            // declaration and make the document invalid.
            var reader = XmlReader.Create(@this.Trim().ToStream(), new XmlReaderSettings() { ConformanceLevel = ConformanceLevel.Document });
            // Yields null if the deserialized object is not a T.
            return new XmlSerializer(typeof(T)).Deserialize(reader) as T;
        }

        public static T ParseJSON<T>(this string @this) where T : class
        {
            return JSON.Deserialize<T>(@this.Trim());
        }
    }
}
