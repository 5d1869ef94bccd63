// Stand-in for Unity's Post-processing Stack v2 (UnityEngine.Rendering.PostProcessing): effect settings with their
// parameter overrides, profiles, volumes and the renderer base class hold their values; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>
    /// Lets the game's effects declare settings and renderers and read profile values: a volume's
    /// profile copies each shared setting on its first read, and the factory caches one property
    /// sheet per shader.
    /// </summary>
    public enum PostProcessEvent { BeforeTransparent = 0, BeforeStack = 1, AfterStack = 2 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public readonly bool allowInSceneView;
        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        { this.renderer = renderer; this.eventType = eventType; this.menuItem = menuItem; this.allowInSceneView = allowInSceneView; }
    }

    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;
        public ParameterOverride() : this(default, false) { }
        public ParameterOverride(T value, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }
        public void Override(T x) { overrideState = true; value = x; }
        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = false, overrideState = true };
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        public T GetSetting<T>() where T : PostProcessEffectSettings => (T)settings.Find(s => s is T);
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }
    }

    /// <summary>profile gives this volume its own copy of the shared profile on first read, as in the package.</summary>
    public class PostProcessVolume : MonoBehaviour
    {
        PostProcessProfile instance;
        public PostProcessProfile sharedProfile;
        public PostProcessProfile profile
        {
            get
            {
                if (instance == null)
                {
                    instance = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null) foreach (var s in sharedProfile.settings) instance.settings.Add(Instantiate(s));
                }
                return instance;
            }
            set => instance = value;
        }
    }

    public sealed class PropertySheet
    {
        public PropertySheet(Material material) { this.material = material; properties = new MaterialPropertyBlock(); }
        public MaterialPropertyBlock properties { get; }
        public Material material { get; }
    }

    public sealed class PropertySheetFactory
    {
        readonly Dictionary<Shader, PropertySheet> sheets = new Dictionary<Shader, PropertySheet>();
        public PropertySheet Get(Shader shader)
        {
            if (!sheets.TryGetValue(shader, out var sheet)) sheets[shader] = sheet = new PropertySheet(new Material(shader));
            return sheet;
        }
    }

    public sealed class PostProcessRenderContext
    {
        public CommandBuffer command;
        public RenderTargetIdentifier source, destination;
        public PropertySheetFactory propertySheets = new PropertySheetFactory();
    }

    public abstract class PostProcessEffectRenderer
    {
        public abstract void Render(PostProcessRenderContext context);
    }

    public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }
    }

    /// <summary>
    /// In this stub, BlitFullscreenTriangle ignores clear and the sheet's property block and hands
    /// only the material and pass to Blit. The package's version clears the target when asked and
    /// draws a full-screen triangle using that block.
    /// </summary>
    public static class RuntimeUtilities
    {
        /// <summary>Records the full-screen blit in the command buffer; nothing draws it.</summary>
        public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass, bool clear = false)
            => cmd.Blit(source, destination, propertySheet.material, pass);
    }
}
