// Stand-in for Unity (UnityEngine.Material, MaterialPropertyBlock, Shader): plain holders of the values
// set on them by name; nothing is drawn. Material.color and mainTexture are the "_Color" and "_MainTex"
// properties, as in Unity. Shader.Find gives one named Shader object per name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<string, Color> itsColors = new Dictionary<string, Color>();
        private Dictionary<string, float> itsFloats = new Dictionary<string, float>();
        private Dictionary<string, Texture> itsTextures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetColor(string name, Color value) { itsColors[name] = value; }
        public void SetFloat(string name, float value) { itsFloats[name] = value; }
        public void SetTexture(string name, Texture value) { itsTextures[name] = value; }

        public Color GetColor(string name)
        {
            Color aValue;
            return itsColors.TryGetValue(name, out aValue) ? aValue : default(Color);
        }

        public float GetFloat(string name)
        {
            float aValue;
            return itsFloats.TryGetValue(name, out aValue) ? aValue : 0f;
        }

        public Texture GetTexture(string name)
        {
            Texture aValue;
            return itsTextures.TryGetValue(name, out aValue) ? aValue : null;
        }

        // True for a property set on this material and for the two that its color / mainTexture stand on.
        public bool HasProperty(string name)
        {
            return name == "_Color" || name == "_MainTex"
                || itsColors.ContainsKey(name) || itsFloats.ContainsKey(name) || itsTextures.ContainsKey(name);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private Dictionary<string, Color> itsColors = new Dictionary<string, Color>();
        private Dictionary<string, float> itsFloats = new Dictionary<string, float>();
        private Dictionary<string, Texture> itsTextures = new Dictionary<string, Texture>();

        public void SetColor(string name, Color value) { itsColors[name] = value; }
        public void SetFloat(string name, float value) { itsFloats[name] = value; }
        public void SetTexture(string name, Texture value) { itsTextures[name] = value; }

        public Color GetColor(string name)
        {
            Color aValue;
            return itsColors.TryGetValue(name, out aValue) ? aValue : default(Color);
        }

        public float GetFloat(string name)
        {
            float aValue;
            return itsFloats.TryGetValue(name, out aValue) ? aValue : 0f;
        }

        public Texture GetTexture(string name)
        {
            Texture aValue;
            return itsTextures.TryGetValue(name, out aValue) ? aValue : null;
        }

        public void Clear()
        {
            itsColors.Clear();
            itsFloats.Clear();
            itsTextures.Clear();
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> itsShaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, float> itsGlobalFloats = new Dictionary<string, float>();
        private static readonly Dictionary<string, Texture> itsGlobalTextures = new Dictionary<string, Texture>();

        private Shader(string theName)
        {
            name = theName;
        }

        public static Shader Find(string name)
        {
            Shader aShader;
            if (!itsShaders.TryGetValue(name, out aShader))
            {
                aShader = new Shader(name);
                itsShaders[name] = aShader;
            }
            return aShader;
        }

        public static void SetGlobalFloat(string name, float value) { itsGlobalFloats[name] = value; }
        public static void SetGlobalTexture(string name, Texture value) { itsGlobalTextures[name] = value; }

        public static float GetGlobalFloat(string name)
        {
            float aValue;
            return itsGlobalFloats.TryGetValue(name, out aValue) ? aValue : 0f;
        }

        public static Texture GetGlobalTexture(string name)
        {
            Texture aValue;
            return itsGlobalTextures.TryGetValue(name, out aValue) ? aValue : null;
        }
    }
}
