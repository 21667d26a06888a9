global using OscConfigAction = LSS4_NORVANIX_CALIBRATION.OscConfigNode;
using System.Collections.Generic;
using LSS.Data.Scenes.VideoScenes;

namespace LSS4_NORVANIX_CALIBRATION
{
    public sealed class OscConfigNode : CommandBase
    {
        public override string TypeName => "OSCConfig"; // Name has to be unqique and stable
        public string DefaultName => "OSCConfig";

        // Clear
        public override void Clear2()
        {
        }

        // Copy
        public override void CopyFrom(CommandBase src)
        {
            Clear2();
            OscConfigNode s = (OscConfigNode)src;
        }
        public override CommandBase Clone()
        {
            OscConfigNode dst = new OscConfigNode();
            dst.CopyFrom(this);

            return dst;
        }

        public override CommandBase2 GetCommandAt(int index)
        {
            return null;
        }
        public override int IndexOfCommand(CommandBase2 command)
        {
            return -1;
        }

        // Serialization / Deserialization
        public override void ReadPayload(ref List<CommandEntry2> entries, XmlPersistableObject source)
        {
        }

        public override void SaveToXml(FenbeRa.Xml.XmlSaveFile svfile, System.Xml.XmlElement xmlNode)
        {
        }

        public override void LoadFromXml(FenbeRa.Xml.XmlLoadFile loadFile, System.Xml.XmlNode? xmlNode)
        {
        }
    }
}
