using FenbeRa.LEDNET3.LNTFiles.LNT;

namespace FenbeRa.LEDNET3.LNTFiles
{
    public class LNTFileUtils
    {

        /// <summary>
        /// Try to open file and detect its type
        /// So far '.ln2' and '.lnt' files are recognized
        /// </summary>
        public static ILNTFileReader TryToOpenFile(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }

            var ln2Reader = new LN2.FileReaderLN2();
            if (ln2Reader.Init(filename))
            {
                return ln2Reader;
            }

            var lntReader = new FileReaderLNT();
            if(lntReader.Init(filename))
            {
                return lntReader;
            }
            return null;
        }
    }
}
