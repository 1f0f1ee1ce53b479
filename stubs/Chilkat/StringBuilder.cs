// Stand-in for Chilkat's StringBuilder class: holds a text, here the XML that is signed and saved.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Chilkat
{
    public class StringBuilder
    {
        internal string Text = "";

        public bool WriteFile(string path, string charset, bool emitBom)
        {
            Encoding encoding = Encoding.GetEncoding(charset);
            byte[] bytes = encoding.GetBytes(Text);
            try
            {
                File.WriteAllBytes(path, emitBom ? encoding.GetPreamble().Concat(bytes).ToArray() : bytes);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
