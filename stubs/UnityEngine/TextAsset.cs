// Stand-in for the Unity engine (UnityEngine.dll): TextAsset.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] data = new byte[0];

        public string text
        {
            get { return new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd(); }
        }

        public byte[] bytes
        {
            get { return data; }
        }
    }
}
