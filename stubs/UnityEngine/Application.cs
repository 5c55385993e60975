// Stand-in for Unity's Application, Debug, Screen, QualitySettings and RenderSettings: settable values, logs to standard error.
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public static string productName { get; set; } = "TrainGame";
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2018.4-stand-in";
        public static string streamingAssetsPath { get; set; } = "StreamingAssets";
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "TrainGame");
        /// <summary>
        /// Always reports a local network here, while Unity reports the device's actual connection.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() { EngineHost.quitRequested = true; }
        /// <summary>
        /// Only logs the url here, while Unity opens it with the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;

        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }

        internal static void Reset() { width = 1080; height = 1920; }
    }

    public static class QualitySettings
    {
        static int s_Level = 3;

        public static int antiAliasing { get; set; }

        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) { s_Level = index; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = index; }

        internal static void Reset() { s_Level = 3; antiAliasing = 0; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
    }
}
