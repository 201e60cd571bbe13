using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SyncServicesGateway
{
    /// <summary>
    /// Holds the configured gateways by name and keeps them in a plain XML file beside the
    /// program. ImageFilter is the licence's restriction and is never read from or written to the
    /// file.
    /// </summary>
    public class GatewayEngine
    {
        public const string DefaultFileName = "SyncServicesGateway.xml";

        [XmlElement("Standard", typeof(StandardFolderPair))]
        [XmlElement("Slida", typeof(SLIDAFolderPair))]
        [XmlElement("Broadcast", typeof(SLIDABroadcaster))]
        public List<Gateway> Gateways { get; set; } = new List<Gateway>();

        [XmlIgnore]
        public string FileName { get; set; }

        private static XmlSerializer CreateSerializer()
        {
            XmlAttributeOverrides overrides = new XmlAttributeOverrides();
            overrides.Add(typeof(Gateway), "ImageFilter", new XmlAttributes { XmlIgnore = true });
            return new XmlSerializer(typeof(GatewayEngine), overrides);
        }

        /// <summary>
        /// Reads the gateways from the file; a missing file gives an engine without gateways.
        /// </summary>
        public static GatewayEngine Load(string fileName)
        {
            GatewayEngine engine = new GatewayEngine();
            if (File.Exists(fileName))
            {
                using (FileStream fs = File.OpenRead(fileName))
                    engine = (GatewayEngine)CreateSerializer().Deserialize(fs);
            }
            engine.FileName = fileName;
            return engine;
        }

        public void Save()
        {
            using (FileStream fs = File.Create(FileName))
                CreateSerializer().Serialize(fs, this);
        }

        public bool Contains(string name)
        {
            return Get(name) != null;
        }

        public Gateway Get(string name)
        {
            return Gateways.FirstOrDefault(gw => gw.Name == name);
        }

        public void Update(Gateway gateway)
        {
            int index = Gateways.FindIndex(gw => gw.Name == gateway.Name);
            if (index >= 0)
                Gateways[index] = gateway;
        }

        public List<Gateway> GetBroadcastMemberGateways(string broadcastName)
        {
            return Gateways.Where(gw => gw.BroadcastMemberShips.Contains(broadcastName)).ToList();
        }
    }
}
