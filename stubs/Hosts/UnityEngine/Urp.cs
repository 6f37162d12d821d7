// Stand-in for Unity's volume framework and the Universal Render Pipeline's camera data and post
// effects. The renderer stand-in grades a camera's picture with the effects of every enabled global
// volume on a layer in that camera's volume mask, while its post-processing is on; a component counts
// only while it overrides a parameter.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        public T value { get; set; }
        public void Override(T x) { overrideState = true; value = x; }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
        internal bool Overrides => GetType().GetFields().Any(f => f.GetValue(this) is VolumeParameter p && p.overrideState);
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components { get; } = new List<VolumeComponent>();
        /// <summary>
        /// The overrides argument is ignored in this stub, so every parameter of the new component
        /// stays off. In URP, Add sets the override on all of its parameters when overrides is
        /// true.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var c = new T();
            components.Add(c);
            return c;
        }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal { get; set; }
        public float priority { get; set; }
        public float weight { get; set; } = 1f;
        public VolumeProfile sharedProfile { get; set; }

        // The effects that grade what this camera renders, lowest priority first.
        internal static List<string> EffectsFor(Camera cam)
        {
            var data = cam.GetComponent<Universal.UniversalAdditionalCameraData>();
            if (data == null || !data.renderPostProcessing) return new List<string>();
            return Live.OfType<Volume>()
                .Where(v => v.enabled && v.isGlobal && v.weight > 0f && v.sharedProfile != null && v.gameObject.activeInHierarchy
                    && (data.volumeLayerMask.value & (1 << v.gameObject.layer)) != 0)
                .OrderBy(v => v.priority)
                .SelectMany(v => v.sharedProfile.components.Where(c => c.active && c.Overrides).Select(c => c.GetType().Name))
                .Distinct().ToList();
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing }
    public enum FilmGrainLookup { Thin1, Thin2, Medium1, Medium2, Medium3 }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public LayerMask volumeLayerMask { get; set; } = 1;
        public bool renderPostProcessing { get; set; }
        public bool renderShadows { get; set; } = true;
        public AntialiasingMode antialiasing { get; set; }
    }

    public class ChannelMixer : VolumeComponent
    {
        public readonly VolumeParameter<float> redOutRedIn = new(), redOutGreenIn = new(), redOutBlueIn = new();
        public readonly VolumeParameter<float> greenOutRedIn = new(), greenOutGreenIn = new(), greenOutBlueIn = new();
        public readonly VolumeParameter<float> blueOutRedIn = new(), blueOutGreenIn = new(), blueOutBlueIn = new();
    }

    public class ColorAdjustments : VolumeComponent
    {
        public readonly VolumeParameter<float> postExposure = new(), contrast = new();
    }

    public class Vignette : VolumeComponent
    {
        public readonly VolumeParameter<Color> color = new();
        public readonly VolumeParameter<float> intensity = new(), smoothness = new();
    }

    public class FilmGrain : VolumeComponent
    {
        public readonly VolumeParameter<FilmGrainLookup> type = new();
        public readonly VolumeParameter<float> intensity = new(), response = new();
    }

    public class LiftGammaGain : VolumeComponent
    {
        public readonly VolumeParameter<Vector4> lift = new(), gamma = new(), gain = new();
    }
}
