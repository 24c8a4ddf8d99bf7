// Stand-in for Unity (UnityEngine.WWW): reads a local file (a plain path or a file:// URL) at once;
// nothing leaves this machine, so any other address answers with a connection error. It is yieldable
// in a coroutine: as an IEnumerator it is already done.
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : IEnumerator
    {
        private readonly byte[] itsBytes = new byte[0];

        public WWW(string url)
        {
            string aPath = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                aPath = Uri.UnescapeDataString(url.Substring("file://".Length));
            }
            else if (url.Contains("://"))
            {
                error = "Cannot connect to destination host";
                return;
            }
            try
            {
                itsBytes = File.ReadAllBytes(aPath);
            }
            catch (Exception)
            {
                error = "Cannot open file " + aPath;
            }
        }

        public string error { get; private set; }
        /// <summary>
        /// Always true, because the constructor has already read the file. Unity's WWW is done only
        /// once its download ends.
        /// </summary>
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public byte[] bytes { get { return itsBytes; } }

        // UTF-8, with a byte order mark left out as Unity does.
        public string text
        {
            get
            {
                using (StreamReader aReader = new StreamReader(new MemoryStream(itsBytes), Encoding.UTF8, true))
                {
                    return aReader.ReadToEnd();
                }
            }
        }

        public static string EscapeURL(string s) { return UnityWebRequest.EscapeURL(s); }

        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return !isDone; }
        void IEnumerator.Reset() { }
    }
}
