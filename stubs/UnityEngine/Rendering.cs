// Stand-in for Unity's rendering and sound components (Camera, Light, Canvas, AudioSource, AudioListener, Gizmos): values only;
// a sound that plays is written to the log ("Sound: clip name").
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;

        /// <summary>Width over height of the screen or the target texture.</summary>
        public float aspect => (float)pixelWidth / pixelHeight;
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>x, y in 0..1 across the view, z the depth in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * p.z;
            return new Vector3(0.5f + 0.5f * p.x / (h * aspect), 0.5f + 0.5f * p.y / h, p.z);
        }

        public void Render() { }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float shadowStrength = 1f;
    }

    public class Canvas : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        [SerializeField] internal bool m_Playing;

        public bool isPlaying => m_Playing;
        public void Play() { m_Playing = true; Debug.Log("Sound: " + (clip != null ? clip.name : "(no clip)") + (loop ? " (looping)" : "")); }
        public void Stop() { m_Playing = false; }
        public void PlayOneShot(AudioClip oneShot) { Debug.Log("Sound: " + (oneShot != null ? oneShot.name : "(no clip)")); }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    /// <summary>Draws nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
