/*
 * Keeps an array of LEC3Key objects indexed by device serial minus a start serial, and moves them
 * between memory, an XML file and a binary public-key file. GenerateDatabase or LoadFromXML builds
 * the set, and GetKeyForSerial looks keys up by serial. The binary form is a header, a key count,
 * a table of offset and length pairs, and then each key's SavePublicToBinary blob. This layout
 * lets LoadKeyFromBinary read one key without loading the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FenbeRa.LEDNET3.LEC3Keys
{
    public class LEC3KeyDatabase
    {
        private UInt32 keyCount = 10000;
        private UInt32 deviceSNStart = 3000;
        private LEC3Key[] keyDatabase;
        public LEC3KeyDatabase(){}
        public LEC3Key[] KeyDatabase
        {
            get { return keyDatabase; }
            set { keyDatabase = value; }
        }
        public const UInt32 DatabaseHeader = 1398359371; //0x5359454B

        /// <summary>
        /// Key i gets serial start + i, so the defaults cover serials 3000 to 12999.
        /// LEC3Key.Generate prints its own failures, so the loop runs past a key that failed.
        /// </summary>
        public void GenerateDatabase(UInt32 start = 3000, UInt32 count = 10000, UInt32 keyLength = 2048)
        {
            try
            {
                keyCount = count;
                keyDatabase = new LEC3Key[keyCount];
                deviceSNStart = start;
                for (UInt32 i = 0; i < keyCount; i++)
                {
                    keyDatabase[i] = new LEC3Key();
                    keyDatabase[i].Generate(start + i, keyLength);
                    Console.WriteLine("Done with {0} Keys", i);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The unsigned subtraction wraps for serials below the start: with start 3000, sn 2999
        /// gives 4294967295, which fails the range check and returns null. sn 3005 returns index 5.
        /// Errors such as an unset array are printed and also return null.
        /// </summary>
        public LEC3Key GetKeyForSerial(UInt32 sn)
        {
            try
            {
                UInt32 offset = sn - deviceSNStart;
                if (offset > keyCount - 1)
                {
                    return null;
                }
                return keyDatabase[offset];
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }

        }

        /// <summary>
        /// serialNo is a 1-based position in the file, not a device serial, and 0 wraps to
        /// 4294967295 and is rejected. For serialNo 3 the reader skips two 8-byte table entries and
        /// reads the entry at byte 24, then seeks to its offset counted from the stream start. The
        /// database must therefore begin at position 0. Only the serial and public key are loaded.
        /// </summary>
        public static LEC3Key LoadKeyFromBinary(Stream s, UInt32 serialNo)
        {
            s.Seek(0, SeekOrigin.Begin);

            BinaryReader br = new BinaryReader(s);
            if (br.ReadUInt32() != DatabaseHeader)
            {
                throw new Exception("Incorrect Key Database!");
            }

            UInt32 keyCount = br.ReadUInt32();
            if (serialNo < 0 || keyCount <= (serialNo-1))
            {
                throw new Exception("Serial No Out of Range: " + serialNo);
            }
            UInt32 indexInCollection = (serialNo-1);//sn doesnt start at zero, so -1

            br.BaseStream.Seek(indexInCollection * 4 * 2, SeekOrigin.Current);

            UInt32 keyIndex = br.ReadUInt32();
            UInt32 keyLen = br.ReadUInt32();

            br.BaseStream.Seek(keyIndex, SeekOrigin.Begin);

            byte[] data = br.ReadBytes((int)keyLen);

            LEC3Key key = new LEC3Key();

            key.LoadPublicFromBinary(data);

            return key;
        }

        /// <summary>
        /// Reads the start serial from the root attribute and one LEC3Key per device node. The
        /// array is sized for every device, but a positive numOfKeysToLoad stops early and leaves
        /// later entries null; zero or less loads all. A parse failure or an exception returns
        /// false.
        /// </summary>
        public bool LoadFromXML(string fileURL, bool isPrivate = false, int numOfKeysToLoad = 1000)
        {
            try
            {
                System.Xml.XmlDocument deviceXML = new System.Xml.XmlDocument();
                deviceXML.Load(fileURL);

                System.Xml.XmlNode deviceDatabase = deviceXML.SelectSingleNode(FenbeRa.Constants.ClientSettings.DeviceDatabase);

                if (!UInt32.TryParse(deviceDatabase.Attributes[FenbeRa.Constants.ClientSettings.StartPOI].InnerText, out deviceSNStart))
                {
                    return false;
                }

                System.Xml.XmlNodeList serialList = deviceDatabase.SelectNodes(FenbeRa.Constants.ClientSettings.Device);

                keyCount = (UInt32)serialList.Count;

                if (keyDatabase != null)
                {
                    keyDatabase = null;
                }

                keyDatabase = new LEC3Key[keyCount];

                for (int i = 0; i < keyCount; i++)
                {
                    if (numOfKeysToLoad > 0 && i == numOfKeysToLoad)
                        break;

                    keyDatabase[i] = new LEC3Key();
                    keyDatabase[i].LoadFromXML(serialList.Item(i), isPrivate);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// A null entry, such as one left by a limited load, throws here and makes the method
        /// return false.
        /// </summary>
        public bool SaveToXML(string fileURL, bool isPrivate = false)
        {
            try
            {
                using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(fileURL))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement(FenbeRa.Constants.ClientSettings.DeviceDatabase);
                    xmlWriter.WriteAttributeString(FenbeRa.Constants.ClientSettings.StartPOI, deviceSNStart.ToString());
                    foreach (LEC3Key item in keyDatabase)
                    {
                        xmlWriter.WriteStartElement(FenbeRa.Constants.ClientSettings.Device);
                        item.SaveToXML(xmlWriter, isPrivate);
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();

                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes a zeroed 8-byte table entry per key, then each blob while recording its absolute
        /// stream position and length, then seeks back to fill in the table, so the stream must be
        /// seekable. With two keys from position 0, the table spans bytes 8 to 23 and the first
        /// blob starts at 24. The stream ends up positioned after the table.
        /// </summary>
        public void SaveBinaryPublicDB(Stream s)
        {
            long databasePos = s.Position;

            byte[] bytes = BitConverter.GetBytes(DatabaseHeader);
            s.Write(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes((UInt32)keyDatabase.Length);
            s.Write(bytes, 0, bytes.Length);

            bytes = new byte[8];
            for (int i = 0; i < keyDatabase.Length; i++)
            {
                s.Write(bytes, 0, bytes.Length);
            }

            List<UInt32> keyIndex = new List<UInt32>();

            for (int i = 0; i < keyDatabase.Length; i++)
            {
                byte[] key = keyDatabase[i].SavePublicToBinary();
                keyIndex.Add((UInt32)s.Position);
                keyIndex.Add((UInt32)key.Length);
                s.Write(key, 0, key.Length);
            }

            s.Seek(databasePos + 8, SeekOrigin.Begin);
            for (int i = 0; i < 2 * keyDatabase.Length; i++)
            {
                bytes = BitConverter.GetBytes(keyIndex[i]);
                s.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Ignores the stored offsets and reads the blobs in sequence using only their lengths,
        /// which relies on the contiguous order SaveBinaryPublicDB writes. An empty read throws.
        /// </summary>
        public void LoadBinaryPublicDB(Stream s)
        {
            BinaryReader fileBinaryReader = new BinaryReader(s);

            if (fileBinaryReader.ReadUInt32() != DatabaseHeader)
            {
                throw new Exception("Incorrect Key Database!");
            }

            UInt32 keyCount = fileBinaryReader.ReadUInt32();

            UInt32[] keyIndex = new UInt32[2 * keyCount];

            for (int i = 0; i < 2 * keyCount; i++)
            {
                keyIndex[i] = fileBinaryReader.ReadUInt32();
            }

            keyDatabase = new LEC3Key[keyCount];

            for (int i = 0; i < keyCount; i++)
            {
                int len = (int)(keyIndex[2 * i + 1]);

                byte[] data = fileBinaryReader.ReadBytes(len);
                if (data.Length <= 0)
                {
                    throw new Exception("Error cant read all the keys!");
                }

                keyDatabase[i] = new LEC3Key();
                keyDatabase[i].LoadPublicFromBinary(data);
            }
        }
    }
}
