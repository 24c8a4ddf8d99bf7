// Stand-in for Unity (UnityEngine.Material, MaterialPropertyBlock, Shader): plain holders of the values
// set on them by name; nothing is drawn. Material.color and mainTexture are the "_Color" and "_MainTex"
// properties, as in Unity. Shader.Find gives one named Shader object per name.
using System.Collections.Generic;

namespace UnityEngine
{
    // The values set by name on a material, a property block or the shaders' globals.
    internal sealed class PropertyValues
    {
        private readonly Dictionary<string, object> itsValues = new Dictionary<string, object>();

        public void Set(string theName, object theValue) { itsValues[theName] = theValue; }
        public bool Has(string theName) { return itsValues.ContainsKey(theName); }
        public void Clear() { itsValues.Clear(); }

        public T Get<T>(string theName)
        {
            object aValue;
            return itsValues.TryGetValue(theName, out aValue) && aValue is T ? (T)aValue : default(T);
        }
    }

    public class Material : Object
    {
        private readonly PropertyValues itsValues = new PropertyValues();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetColor(string name, Color value) { itsValues.Set(name, value); }
        public void SetFloat(string name, float value) { itsValues.Set(name, value); }
        public void SetTexture(string name, Texture value) { itsValues.Set(name, value); }
        public Color GetColor(string name) { return itsValues.Get<Color>(name); }
        public float GetFloat(string name) { return itsValues.Get<float>(name); }
        public Texture GetTexture(string name) { return itsValues.Get<Texture>(name); }

        // True for a property set on this material and for the two that its color / mainTexture stand on.
        public bool HasProperty(string name)
        {
            return name == "_Color" || name == "_MainTex" || itsValues.Has(name);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly PropertyValues itsValues = new PropertyValues();

        public void SetColor(string name, Color value) { itsValues.Set(name, value); }
        public void SetFloat(string name, float value) { itsValues.Set(name, value); }
        public void SetTexture(string name, Texture value) { itsValues.Set(name, value); }
        public Color GetColor(string name) { return itsValues.Get<Color>(name); }
        public float GetFloat(string name) { return itsValues.Get<float>(name); }
        public Texture GetTexture(string name) { return itsValues.Get<Texture>(name); }
        public void Clear() { itsValues.Clear(); }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> itsShaders = new Dictionary<string, Shader>();
        private static readonly PropertyValues itsGlobals = new PropertyValues();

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

        public static void SetGlobalFloat(string name, float value) { itsGlobals.Set(name, value); }
        public static void SetGlobalTexture(string name, Texture value) { itsGlobals.Set(name, value); }
        public static Texture GetGlobalTexture(string name) { return itsGlobals.Get<Texture>(name); }
    }
}
