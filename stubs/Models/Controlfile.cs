// Stand-in for the maker's installer library (SolmeVik.ZenvaNex.DVD.Setup.Library), which is not in
// this repository: only the members the patcher calls.
using System.IO;
using System.Xml.Serialization;

namespace SolmeVik.ZenvaNex.DVD.Setup.Library.Models
{
    /// <summary>
    /// The product's XML configuration file (EFile.AppConfiguration), as far as the patcher uses it.
    /// </summary>
    public class Controlfile
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Controlfile));

        public BDFConfiguration BDFConfiguration { get; set; } = new BDFConfiguration();

        public static Controlfile Deserialize(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (Controlfile)Serializer.Deserialize(stream);
            }
        }

        public static void Serialize(Controlfile controlfile, string path)
        {
            using (var stream = File.Create(path))
            {
                Serializer.Serialize(stream, controlfile);
            }
        }
    }

    public class BDFConfiguration
    {
        /// <summary>
        /// The folders the product reads its data from.
        /// </summary>
        public string[] DataPaths { get; set; } = new string[0];
    }
}
