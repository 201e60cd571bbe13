using System.IO;
using System.Text;
using Ude;

namespace PMSConnector
{
    /// <summary>
    /// Misc helpers for the exchange file
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Detects the encoding of a text file from its content. When the detector finds no
        /// charset, or one the system does not know, the current culture's ANSI code page (the
        /// system's default on Windows) is returned.
        /// </summary>
        public static Encoding GetFileEncoding(string path)
        {
            CharsetDetector detector = new CharsetDetector();
            using (FileStream fs = File.OpenRead(path))
            {
                detector.Feed(fs);
                detector.DataEnd();
            }

            if (detector.Charset != null)
            {
                try
                {
                    return Encoding.GetEncoding(detector.Charset);
                }
                catch (System.ArgumentException)
                {
                }
            }
            return Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ANSICodePage);
        }
    }
}
