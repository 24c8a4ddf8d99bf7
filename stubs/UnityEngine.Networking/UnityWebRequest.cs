// Stand-in for Unity (UnityEngine.Networking.UnityWebRequest): only its URL escaping, which WWW.EscapeURL
// also uses (Unity's WWWTranscoder rules: UTF-8, space as '+', lower-case %xx for reserved characters).
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        private const string itsForbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

        public static string EscapeURL(string s)
        {
            if (s == null) return null;
            if (s == "") return "";
            StringBuilder aResult = new StringBuilder();
            foreach (byte aByte in Encoding.UTF8.GetBytes(s))
            {
                if (aByte == ' ')
                {
                    aResult.Append('+');
                }
                else if (aByte < 32 || aByte > 126 || itsForbidden.IndexOf((char)aByte) >= 0)
                {
                    aResult.Append('%').Append(aByte.ToString("x2"));
                }
                else
                {
                    aResult.Append((char)aByte);
                }
            }
            return aResult.ToString();
        }
    }
}
