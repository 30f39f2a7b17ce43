using System;
using System.Runtime.Serialization;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Extensions;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup;
using Xunit;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Tests
{
    public class ConfigurationTests
    {
        private static readonly StreamingContext Context = new StreamingContext(StreamingContextStates.All);

        [Fact]
        public void LoadFromString_ReadsBackTheStoredConfiguration()
        {
            // The configuration is built through its serialization constructors, using the field
            // names of the stored form.
            var common = new SerializationInfo(typeof(Configuration.ConfigurationCommon), new FormatterConverter());
            common.AddValue("title", "Patch title");
            common.AddValue("manufacturer", "Vendor");
            common.AddValue("name", "Product");
            common.AddValue("longName", "Product long name");
            common.AddValue("version", "2.1.0.0");
            common.AddValue("versionName", "2.1");
            common.AddValue("id", "id");
            common.AddValue("productId", "product id");
            common.AddValue("executable", "Product.exe");
            common.AddValue("patchNumber", 3);

            var requiredSpace = new SerializationInfo(typeof(Configuration.ConfigurationRequiredSpace), new FormatterConverter());
            requiredSpace.AddValue("total", 150);
            requiredSpace.AddValue("totalUnit", "mb");

            var configuration = new SerializationInfo(typeof(Configuration), new FormatterConverter());
            configuration.AddValue("common", new Configuration.ConfigurationCommon(common, Context));
            configuration.AddValue("requiredSpace", new Configuration.ConfigurationRequiredSpace(requiredSpace, Context));

            // The configuration makes a round trip in the compressed form used in the registry.
            Configuration.LoadFromString(new Configuration(configuration, Context).SerializeToEncodedString(true));

            Assert.Equal("Vendor", Configuration.Values.Common.Manufacturer);
            Assert.Equal("Product", Configuration.Values.Common.Name);
            Assert.Equal(new Version(2, 1, 0, 0), Configuration.Values.Common.Version);
            Assert.Equal(3, Configuration.Values.Common.PatchNumber);
            // 150 mb gives 150 × 1024 × 1024 = 157286400 bytes.
            Assert.Equal(150L * 1024 * 1024, Configuration.Values.RequiredSpace.TotalInBytes);
            // The expected text is formatted as FormatBytes formats it, so it holds in any
            // culture.
            Assert.Equal(string.Format("{0:0.#} MB", 150), Configuration.Values.RequiredSpace.TotalAsString);
        }

        [Fact]
        public void ParseIniValue_SplitsNumberAndUnit_AndRejectsAMissingValue()
        {
            Assert.True(RequiredSpaceParser.Parse("250 GB", out var bytes, out var unit));
            // The unit comes back in lower case, as ToBytes expects.
            Assert.Equal(250, bytes);
            Assert.Equal("gb", unit);

            // A missing value gives false and zero.
            Assert.False(RequiredSpaceParser.Parse(null, out bytes, out unit));
            Assert.Equal(0, bytes);
        }

        /// <summary>
        /// Reaches the protected parser of settings.ini's [RequiredSpace] values.
        /// </summary>
        private class RequiredSpaceParser : Configuration.ConfigurationRequiredSpace
        {
            private RequiredSpaceParser()
                : base((Configuration)null)
            {
            }

            public static bool Parse(string value, out int bytes, out string unit)
            {
                return ParseIniValue(value, out bytes, out unit);
            }
        }
    }
}
