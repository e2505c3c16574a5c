/*
 * Writes and reads objects of type T as files in three formats: DataContract XML, XmlSerializer
 * XML and binary. Each write replaces any existing file. Every method except
 * DeserializeDataContractNoLogging first logs the path through LogFactory.IO. The null-conditional
 * call skips logging when Initialize was given null, but the getter still throws if Initialize
 * never ran.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using BraroTec.ProcessingService.Common.Logging;
using System.IO;

namespace BraroTec.ProcessingService.Common.IO
{
    public static class SerializationHelper
    {
        public static void SerializeDataContractAndOverride<T>(string filePath, T objectToSerialize,
            XmlWriterSettings xmlWriterSettings)
        {
            LogFactory.IO?.Info($"Serializing '{filePath}'");

            // FileMode.Create truncates an existing file, and FileShare.None keeps other openers
            // out until the writer is disposed. The writer settings decide indentation and
            // encoding.
            using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var writer = XmlWriter.Create(fileStream, xmlWriterSettings))
            {
                var dataContractSerializer = new DataContractSerializer(typeof(T));
                dataContractSerializer.WriteObject(writer, objectToSerialize);
            }
        }

        public static T DeserializeDataContract<T>(string filePath)
        {
            LogFactory.IO?.Info($"Deserializing '{filePath}'");
            return DeserializeDataContractNoLogging<T>(filePath);
        }

        /// <summary>
        /// This variant skips LogFactory entirely, so it works before the IO logger is initialized.
        /// A stored object of another type fails at the cast with InvalidCastException.
        /// </summary>
        public static T DeserializeDataContractNoLogging<T>(string filePath)
        {
            var dataContractSerializer = new DataContractSerializer(typeof(T));
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return (T)dataContractSerializer.ReadObject(fileStream);
            }
        }

        public static void SerializeXmlAndOverride<T>(string filePath, T objectToSerialize,
            XmlSerializerNamespaces namespaces = null)
        {
            LogFactory.IO?.Info($"Serializing '{filePath}'");

            var serializer = new XmlSerializer(typeof(T));

            // The StreamWriter path constructor overwrites an existing file and writes UTF-8. Null
            // namespaces leave the serializer's defaults in place.
            using (TextWriter writer = new StreamWriter(filePath))
            {
                serializer.Serialize(writer, objectToSerialize, namespaces);
            }
        }

        public static T DeserializeXml<T>(string filePath)
        {
            LogFactory.IO?.Info($"Deserializing '{filePath}'");

            var serializer = new XmlSerializer(typeof(T));

            using (var reader = new StreamReader(filePath))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public static void SerializeBinaryAndOverride<T>(string filePath, T objectToSerialize)
        {
            LogFactory.IO?.Info($"Serializing '{filePath}'");

            var binaryFormatter = new BinaryFormatter();
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                binaryFormatter.Serialize(fs, objectToSerialize);
            }
        }

        public static T DeserializeBinary<T>(string filePath)
        {
            LogFactory.IO?.Info($"Deserializing '{filePath}'");

            var binaryFormatter = new BinaryFormatter();
            // FileShare.Read lets other readers open the file at the same time but blocks writers
            // until the stream closes.
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return (T)binaryFormatter.Deserialize(fs);
            }
        }
    }
}
