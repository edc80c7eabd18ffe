// Part of the stand-in for the Unity engine: renderers, materials, textures, sprites, camera, animator, audio, particles (state only, nothing is drawn or played).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// The instance that material or materials makes keeps the source's name here, unlike Unity,
    /// where that instance gets " (Instance)" added to its name.
    /// </summary>
    public class Renderer : Component
    {
        private bool _enabled = true;
        private Material[] _materials = new Material[0];
        // The copies this renderer made for its `material` / `materials` getters.
        [NonSerialized] private readonly List<Material> _copies = new List<Material>();

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials.Length == 0)
                {
                    _materials = new[] { value };
                }
                else
                {
                    _materials = (Material[])_materials.Clone();
                    _materials[0] = value;
                }
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material material
        {
            get => _materials.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (var i = 0; i < _materials.Length; i++)
                {
                    Own(i);
                }

                return (Material[])_materials.Clone();
            }
            set => sharedMaterials = value;
        }

        private Material Own(int index)
        {
            var shared = _materials[index];
            if (shared && !_copies.Contains(shared))
            {
                var copy = new Material(shared);
                _copies.Add(copy);
                _materials[index] = copy;
            }

            return _materials[index];
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        private Shader()
        {
        }

        /// <summary>
        /// Any name gives a new shader here, even a name no shader has, unlike Unity, which returns
        /// null for an unknown name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float[]> _floatArrays = new Dictionary<string, float[]>();

        public Material(Shader shader)
        {
            this.shader = shader;
            color = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            renderQueue = source.renderQueue;
            _colors = new Dictionary<string, Color>(source._colors);
            foreach (var pair in source._floatArrays)
            {
                _floatArrays[pair.Key] = (float[])pair.Value.Clone();
            }
        }

        internal override Object CloneAsset() => new Material(this);

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetColor(string name, Color value) => _colors[name] = value;
        public Color GetColor(string name) => _colors.TryGetValue(name, out var value) ? value : default;
        public void SetFloatArray(string name, float[] values) => _floatArrays[name] = (float[])values.Clone();
        public float[] GetFloatArray(string name) => _floatArrays.TryGetValue(name, out var values) ? (float[])values.Clone() : null;
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are ignored here, unlike Unity, which makes a texture of that size.
        /// </summary>
        public Texture2D(int width, int height)
        {
        }
    }

    public class Sprite : Object
    {
        private Sprite()
        {
        }

        /// <summary>
        /// The arguments are ignored and an empty sprite comes back, unlike Unity, which builds the
        /// sprite from the texture, rect and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> _cameras = new List<Camera>();

        public Camera()
        {
            _cameras.Add(this);
        }

        public float fieldOfView { get; set; } = 60;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// This gives the first enabled camera on a live object and never looks at the MainCamera
        /// tag that Unity uses.
        /// </summary>
        public static Camera main
        {
            get
            {
                _cameras.RemoveAll(c => c._destroyed);
                return _cameras.Find(c => c.enabled && c._gameObject.IsLive);
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            var p = Quaternion.Inverse(t.rotation) * (position - t.position);
            var tanHalf = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            var x = p.x / (p.z * tanHalf * aspect);
            var y = p.y / (p.z * tanHalf);
            return new Vector3((x + 1) / 2, (y + 1) / 2, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<int, int> _integers = new Dictionary<int, int>();

        public float speed { get; set; } = 1;

        // FNV-1a over the UTF-16 code units: fixed across runs.
        public static int StringToHash(string name)
        {
            var hash = 2166136261u;
            foreach (var c in name)
            {
                hash = (hash ^ c) * 16777619u;
            }

            return unchecked((int)hash);
        }

        public void SetInteger(int id, int value) => _integers[id] = value;
        public int GetInteger(int id) => _integers.TryGetValue(id, out var value) ? value : 0;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        [field: NonSerialized] public bool isPlaying { get; private set; }

        /// <summary>
        /// Nothing plays, and isPlaying stays true until Stop, unlike Unity, where it turns false
        /// when the clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioListener : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        private float _duration = 5;

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public float duration
            {
                get => _system._duration;
                set => _system._duration = value;
            }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public float rotation { get; set; }
        }

        public MainModule main => new MainModule(this);

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void Emit(EmitParams emitParams, int count)
        {
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
    }

    public static class ColorUtility
    {
        /// <summary>
        /// Only #RRGGBB and #RRGGBBAA are accepted here, while Unity also takes #RGB, #RGBA and
        /// color names such as red.
        /// </summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (htmlString == null || !htmlString.StartsWith("#") || htmlString.Length != 7 && htmlString.Length != 9 ||
                !uint.TryParse(htmlString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return false;
            }

            if (htmlString.Length == 7)
            {
                value = value << 8 | 0xFF;
            }

            color = new Color((value >> 24) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }
    }
}
