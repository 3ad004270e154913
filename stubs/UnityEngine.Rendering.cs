// Stand-in for the Unity engine's graphics, GUI, camera, physics and UI (UnityEngine, UnityEngine.Rendering,
// UnityEngine.UI): nothing is rendered; textures, meshes, materials and renderers keep what is set on them,
// GUI.DrawTexture lists what was drawn, the camera is a pinhole and the physics world is flat ground planes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum RenderQueue { Transparent = 3000 }
}

namespace UnityEngine.UI
{
    public class MaskableGraphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }
}

namespace UnityEngine
{
    public enum EventType { Repaint = 7 }

    public sealed class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; internal set; }
    }

    public static class GUI
    {
        /// <summary>What OnGUI drew in the last frame, for the host to read.</summary>
        public static readonly List<(Rect Rect, Texture Texture, Color Color)> Drawn = new List<(Rect, Texture, Color)>();
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; }
        public static void DrawTexture(Rect position, Texture image) => Drawn.Add((position, image, color));
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D _white;
        private Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Resize(width, height);
        public static Texture2D whiteTexture => _white ? _white : _white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();

        /// <summary>Nothing to upload: the stand-in has no graphics device.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        internal void Resize(int width, int height) => (this.width, this.height) = (width, height);
    }

    public static class ImageConversion
    {
        /// <summary>Takes a PNG's size from its header; the stand-in decodes no pixels.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // Only PNG is recognised in this stub, while Unity's LoadImage also reads JPEG data.
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature) ||
                System.Text.Encoding.ASCII.GetString(data, 12, 4) != "IHDR") return false;
            int Read(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            tex.Resize(Read(16), Read(20));
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// This stub ignores rect and pivot, whereas Unity's sprite takes its area and pivot from
        /// them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();
        private int[] _properties;
        public bool isSupported => true;

        public static int PropertyToID(string name) =>
            PropertyIds.TryGetValue(name, out int id) ? id : PropertyIds[name] = PropertyIds.Count + 1;

        /// <summary>The stand-in ships one built-in shader.</summary>
        public static Shader Find(string name) => name == "Sprites/Default"
            ? new Shader { name = name, _properties = new[] { PropertyToID("_Color"), PropertyToID("_MainTex") } }
            : null;

        internal bool HasProperty(int id) => _properties.Contains(id);
    }

    public sealed class Material : Object
    {
        public Material(Shader shader) => this.shader = shader;
        public Shader shader { get; }
        public int renderQueue { get; set; }
        public Texture mainTexture { get; set; }
        public bool HasProperty(int nameID) => shader && shader.HasProperty(nameID);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Color> Colors = new Dictionary<int, Color>();
        public void SetColor(int nameID, Color value) => Colors[nameID] = value;
        public Color GetColor(int nameID) => Colors.TryGetValue(nameID, out Color value) ? value : default;
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock _properties = new MaterialPropertyBlock();
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }

        /// <summary>
        /// Merges into the renderer's colours and keeps earlier ones. Unity replaces the renderer's
        /// whole block, and there a null block clears it instead of throwing.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            foreach (KeyValuePair<int, Color> color in properties.Colors) _properties.Colors[color.Key] = color.Value;
        }

        /// <summary>
        /// Adds to dest without clearing it first, whereas Unity clears dest before copying the
        /// renderer's values.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            foreach (KeyValuePair<int, Color> color in _properties.Colors) dest.Colors[color.Key] = color.Value;
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; private set; } = Array.Empty<Vector3>();
        public int[] triangles { get; private set; } = Array.Empty<int>();
        public Color[] colors { get; set; }
        public Vector3[] normals { get; private set; } = Array.Empty<Vector3>();
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        /// <summary>
        /// The submesh index is ignored in this stub, while Unity sets the triangles of that
        /// submesh.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();

        public void RecalculateNormals()
        {
            normals = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]], n = Vector3.Cross(vertices[triangles[i + 1]] - a, vertices[triangles[i + 2]] - a);
                for (int k = 0; k < 3; k++) normals[triangles[i + k]] += n;
            }
            for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
        }

        /// <summary>Bounds are computed on demand by the stand-in; nothing to cache.</summary>
        public void RecalculateBounds() { }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public sealed class CanvasRenderer : Component { }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// Any active, enabled camera qualifies in this stub, while Unity's Camera.main requires
        /// the MainCamera tag.
        /// </summary>
        public static Camera main => All<Camera>().FirstOrDefault(camera => camera.isActiveAndEnabled);

        /// <summary>Pinhole projection from the camera's transform; z is the depth along its forward axis.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float focal = 1f / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f), aspect = (float)Screen.width / Screen.height;
            return new Vector3(0.5f + 0.5f * focal * local.x / (aspect * local.z), 0.5f + 0.5f * focal * local.y / local.z, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
        }
    }

    public class Collider : Component { }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Collider collider;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    /// <summary>Each active Collider is a flat, level ground plane at its transform's height.</summary>
    public static class Physics
    {
        /// <summary>
        /// Only the first active collider on the mask is ever tested here, while Unity tests every
        /// collider.
        /// </summary>
        private static Collider Ground(int layerMask) => Object.All<Collider>()
            .FirstOrDefault(c => c.gameObject.activeInHierarchy && (layerMask & 1 << c.gameObject.layer) != 0);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            Collider ground = Ground(layerMask);
            Vector3 ray = direction.normalized;
            if (!ground || ray.y == 0f) return false;
            float distance = (ground.transform.position.y - origin.y) / ray.y;
            if (distance < 0f || distance > maxDistance) return false;
            hitInfo = new RaycastHit { point = origin + ray * distance, normal = Vector3.up, collider = ground };
            return true;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Collider ground = Ground(layerMask);
            return ground && (start.y - ground.transform.position.y) * (end.y - ground.transform.position.y) <= 0f;
        }
    }
}
