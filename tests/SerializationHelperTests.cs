/*
 * Writes a Sample to a file in each of three formats, twice over the same paths, then reads each
 * file back and expects only the second write. The first name is longer, so a write that kept the
 * old file's tail would not read back as the second sample.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using BraroTec.ProcessingService.Common.IO;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    /// <summary>
    /// Carries both attributes so one type can go through all three formats the test uses.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Sample
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Count { get; set; }
    }

    public class SerializationHelperTests
    {
        [Fact]
        public void WritesAndReadsBackEachFormatReplacingTheFile()
        {
            using (var folder = new TestFolder())
            {
                var dataContract = folder.Combine("a.xml");
                var xml = folder.Combine("b.xml");
                var binary = folder.Combine("c.bin");
                foreach (var name in new[] { "a much longer first name", "second" })
                {
                    // Count follows the name's length, so "second" gives the expected 6.
                    var sample = new Sample { Name = name, Count = name.Length };
                    SerializationHelper.SerializeDataContractAndOverride(dataContract, sample, new XmlWriterSettings());
                    SerializationHelper.SerializeXmlAndOverride(xml, sample);
                    SerializationHelper.SerializeBinaryAndOverride(binary, sample);
                }

                foreach (var read in new[]
                {
                    SerializationHelper.DeserializeDataContract<Sample>(dataContract),
                    SerializationHelper.DeserializeXml<Sample>(xml),
                    SerializationHelper.DeserializeBinary<Sample>(binary)
                })
                {
                    Assert.Equal("second", read.Name);
                    Assert.Equal(6, read.Count);
                }
            }
        }
    }
}
