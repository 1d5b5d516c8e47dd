// Stand-in for Unity's camera, renderers, particles, audio and gizmos: plain state, no drawing and
// no sound. Audio writes what it would play to the log. Only what the game calls.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        private static float Aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// Always projects orthographically, with p.z passed through as the depth; Unity's camera
        /// also handles perspective projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var local = new Vector3((p.x / Screen.width * 2 - 1) * orthographicSize * Aspect, (p.y / Screen.height * 2 - 1) * orthographicSize, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((local.x / (orthographicSize * Aspect) + 1) / 2 * Screen.width, (local.y / orthographicSize + 1) / 2 * Screen.height, local.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer
    {
        private Material own;
        public Material material { get => own ??= new Material(); set => own = value; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[0];
        public float widthMultiplier = 1;
        public int positionCount { get => points.Length; set => System.Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public void Play() => Debug.Log($"[audio] {name} plays {clip?.name}{(loop ? " (loop)" : "")}");
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1) => Debug.Log($"[audio] {name} plays {oneShot?.name} at volume {volumeScale:0.##}");
    }

    public static class Gizmos
    {
        public static Color color;
        /// <summary>
        /// Draws nothing in this stub; Unity draws the line in the Scene view when it is called
        /// during gizmo drawing.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
