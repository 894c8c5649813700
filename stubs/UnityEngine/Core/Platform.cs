// Stand-in for UnityEngine's Application, Screen, SystemInfo, Debug, Social and WWW, with setters for the console player.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android = 11,
    }

    public enum SystemLanguage
    {
        Arabic = 1,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
    }

    public static class Application
    {
        private static bool __quitRequested, __quitCancelled;

        public static string version => "1.0.0";

        public static string identifier => "com.example.tanks";

        public static bool isEditor => false;

        public static bool isPlaying => true;

        public static bool isMobilePlatform => true;

        public static RuntimePlatform platform => RuntimePlatform.Android;

        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>True once a Quit went through (OnApplicationQuit ran and nobody cancelled it).</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>
        /// Unity's Quit ends the player. Here it only sets a flag, which EndFrame handles after the
        /// frame by sending OnApplicationQuit and setting HasQuit, and the program keeps running.
        /// </summary>
        public static void Quit() => __quitRequested = true;

        public static void CancelQuit() => __quitCancelled = true;

        /// <summary>
        /// This only prints the URL to the console, whereas Unity opens it on the device.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("[OpenURL] " + url);

        internal static void EndFrame()
        {
            if (!__quitRequested || HasQuit) return;
            __quitRequested = false;
            __quitCancelled = false;
            foreach (GameObject go in EngineLoop.GameObjects.ToArray())
                foreach (Component c in go._components.ToArray())
                    if (c is MonoBehaviour mb && !mb._destroyed) EngineLoop.Send(mb, "OnApplicationQuit");
            HasQuit = !__quitCancelled;
        }

        internal static void ResetState() => HasQuit = __quitRequested = __quitCancelled = false;
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and height are read-only and report the real display. Here they can
        /// be set, they default to 1920 by 1080, and dpi is a constant.
        /// </summary>
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static float dpi => 326f;
    }

    public static class SystemInfo
    {
        public static string deviceName { get; set; } = Environment.MachineName;

        public static string deviceModel { get; set; } = "Console";

        /// <summary>Derived from deviceName.</summary>
        public static string deviceUniqueIdentifier => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(deviceName))).ToLowerInvariant();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Social
    {
        public static ILocalUser localUser { get; } = new LocalUser();

        private sealed class LocalUser : ILocalUser
        {
            public void Authenticate(Action<bool> callback) => callback(true);
        }
    }

    public static class WWW
    {
        // Form-style escaping: unreserved characters stay, space becomes '+', other UTF-8 bytes become %XX.
        public static string EscapeURL(string s)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if (b < 128 && (char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' || c == '*')) sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }
}
