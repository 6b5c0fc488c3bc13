/*
 * Holds the description of an available update: a full package and an optional patch, each with
 * URL, hash, version and run parameters. Load builds an instance from an XML stream and Save
 * writes one to a file, both through XmlSerializer on the public read-write properties. Proxy and
 * Log are left out of the XML, so a caller sets them after Load.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Net;
using Caliburn.Micro;
using System.IO;
using System.Security.Cryptography;

namespace BrisaNex.Updater
{
    /// <summary>
    /// Класс отвечает за разбор обновления
    /// </summary>
    public class UpdateConfig
    {
        public string URL { get; set; }
        public string Desc { get; set; }
        public string Version { get; set; }
        public string RunParams { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }
        public bool Critical { get; set; }

        public string PatchUrl { get; set; }
        public string PatchHash { get; set; }
        public string PatchVersion { get; set; }
        public string PatchRunParams { get; set; }

        /// <summary>
        /// Not serialized, so it is null right after Load.
        /// </summary>
        [XmlIgnore]
        public IWebProxy Proxy { get; set; }
        [XmlIgnore]
        public ILog Log { get; set; }

        public static UpdateConfig Load(Stream stream)
        {
            var xmlSer = new XmlSerializer(typeof(UpdateConfig));
            // Prohibiting DTDs makes a document with a DOCTYPE throw, and a null resolver keeps
            // external resources from being fetched.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(stream, settings))
            {
                return (UpdateConfig)xmlSer.Deserialize(reader);
            }
        }
        public void Save(string filename)
        {
            // The directory is created only when the target file and its folder are both missing.
            if (!File.Exists(filename) && !Directory.Exists(Path.GetDirectoryName(filename)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
            }
            XmlSerializer formatter = new XmlSerializer(typeof(UpdateConfig));
            // FileMode.Create truncates an existing file before the new XML is written.
            using (Stream str = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                formatter.Serialize(str, this);
            }
        }
    }


}
