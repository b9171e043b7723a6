// Stand-in for the Unity engine: Time, Screen, Application, SystemInfo, Debug, GUIUtility, enums and attributes.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        Landscape = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Russian = 30,
        Spanish = 34,
        Ukrainian = 37,
        Unknown = 42
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    /// <summary>Simulated time: each frame adds deltaTime = timeScale / targetFrameRate (30 when unset).</summary>
    public static class Time
    {
        internal static double now;

        public static float time { get { return (float)now; } }
        public static float deltaTime { get; private set; } = 1f / 30f;
        public static int frameCount { get { return Engine.frameCount; } }

        internal static void Advance()
        {
            var rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
            deltaTime = 1f / rate;
            now += deltaTime;
        }

        internal static void Reset()
        {
            now = 0;
            deltaTime = 1f / 30f;
        }
    }

    /// <summary>Size settable by the host (default 1280x720). Setting a fixed orientation turns the device to it;
    /// AutoRotation keeps the current one when the autorotate flags allow it, else the first allowed one.</summary>
    public static class Screen
    {
        private static ScreenOrientation current = ScreenOrientation.LandscapeLeft;
        private static ScreenOrientation requested = ScreenOrientation.AutoRotation;
        private static bool portrait = true, upsideDown = true, landscapeLeft = true, landscapeRight = true;

        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;

        public static ScreenOrientation orientation
        {
            get { return current; }
            set
            {
                requested = value;
                if (value == ScreenOrientation.AutoRotation)
                    Rotate();
                else
                    current = value;
            }
        }

        public static bool autorotateToPortrait { get { return portrait; } set { portrait = value; Rotate(); } }
        public static bool autorotateToPortraitUpsideDown { get { return upsideDown; } set { upsideDown = value; Rotate(); } }
        public static bool autorotateToLandscapeLeft { get { return landscapeLeft; } set { landscapeLeft = value; Rotate(); } }
        public static bool autorotateToLandscapeRight { get { return landscapeRight; } set { landscapeRight = value; Rotate(); } }

        private static bool Allowed(ScreenOrientation o)
        {
            return (o == ScreenOrientation.Portrait && portrait) || (o == ScreenOrientation.PortraitUpsideDown && upsideDown)
                || (o == ScreenOrientation.LandscapeLeft && landscapeLeft) || (o == ScreenOrientation.LandscapeRight && landscapeRight);
        }

        private static void Rotate()
        {
            if (requested != ScreenOrientation.AutoRotation || Allowed(current))
                return;
            foreach (var o in new[] { ScreenOrientation.LandscapeLeft, ScreenOrientation.LandscapeRight, ScreenOrientation.Portrait, ScreenOrientation.PortraitUpsideDown })
            {
                if (Allowed(o))
                {
                    current = o;
                    return;
                }
            }
        }

        internal static void Reset()
        {
            width = 1280;
            height = 720;
            portrait = upsideDown = landscapeLeft = landscapeRight = true;
            current = ScreenOrientation.LandscapeLeft;
            requested = ScreenOrientation.AutoRotation;
        }
    }

    public static class Application
    {
        public static string identifier
        {
            // This is a fixed identifier in this stub, while Unity returns the one set for the
            // built player.
            get { return "com.example.slots"; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static bool isPlaying
        {
            // This is fixed at true in this stub, while Unity gives false in the editor outside
            // play mode.
            get { return true; }
        }

        /// <summary>Env var GAME_DATA_PATH, else a folder in the temp directory; created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Path.GetTempPath(), "slots-game", "files");
                path = path.Replace('\\', '/').TrimEnd('/');
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Does not end the process: sets Engine.QuitRequested.</summary>
        public static void Quit()
        {
            Engine.QuitRequested = true;
            Debug.Log("Application.Quit()");
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem
        {
            // This is a fixed string in this stub, whatever system runs the code, while Unity
            // reports the real operating system.
            get { return "Android OS 9 / API-28"; }
        }

        public static string deviceUniqueIdentifier
        {
            get { return AndroidDevice.DeviceId; }
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild
        {
            get { return Engine.DebugBuild; }
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message) { Engine.Write(Text(message)); }
        /// <summary>
        /// The context object is dropped in this stub, while in Unity it links the log entry to
        /// that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Engine.Write("Warning: " + Text(message)); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Engine.Write("Error: " + Text(message)); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { LogError(exception); }
        public static void LogException(Exception exception, Object context) { LogError(exception); }
    }

    public static class GUIUtility
    {
        /// <summary>GUI and screen coordinates are the same here.</summary>
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint)
        {
            return guiPoint;
        }
    }
}
