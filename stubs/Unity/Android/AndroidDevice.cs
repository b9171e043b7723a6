// Stand-in for the Android device side: the Java classes the scripts call (AndroidUtil, UnityPlayer, the activity).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Plain values in place of the phone: network state, device id, version, toasts, e-mails, opened screens.
    /// AndroidJavaClass/AndroidJavaObject calls land in Dispatch by Java class and member name.
    /// </summary>
    public static class AndroidDevice
    {
        public sealed class Email
        {
            public string Subject;
            public string Body;
            public string Recipient;
        }

        private const string UtilClass = "com.android.support.v7.utils.AndroidUtil";
        private const string PlayerClass = "com.unity3d.player.UnityPlayer";
        private const string ActivityClass = "com.unity3d.player.UnityPlayerActivity";
        private const string ContextClass = "android.app.Application";
        private static readonly AndroidJavaObject activity = new AndroidJavaObject(ActivityClass);
        private static readonly AndroidJavaObject context = new AndroidJavaObject(ContextClass);
        private static string deviceId;

        static AndroidDevice()
        {
            Reset();
        }

        /// <summary>Answer of isNetworkAvailable; default: env var DEVICE_NETWORK is not "off".</summary>
        public static bool NetworkAvailable { get; set; }
        public static string Version { get; set; }
        public static string UserAgent { get; set; }
        /// <summary>E-mail the chooser answers with (message "onReceivedEmail" to the named object); null: no answer.</summary>
        public static string ChooserEmail { get; set; }
        public static List<string> Toasts { get; } = new List<string>();
        /// <summary>Names of the objects that asked for the e-mail chooser.</summary>
        public static List<string> EmailChooserRequests { get; } = new List<string>();
        public static List<Email> EmailsSent { get; } = new List<Email>();
        public static List<string> MarketOpened { get; } = new List<string>();
        public static List<string> DirectoriesCreated { get; } = new List<string>();
        public static int SmsDirectoryOpened { get; set; }

        /// <summary>Generated once per install, kept in the file device-id under persistentDataPath.</summary>
        public static string DeviceId
        {
            get
            {
                if (deviceId == null)
                {
                    var file = Path.Combine(Application.persistentDataPath, "device-id");
                    if (File.Exists(file))
                        deviceId = File.ReadAllText(file).Trim();
                    if (string.IsNullOrEmpty(deviceId))
                        DeviceId = Guid.NewGuid().ToString("N").Substring(0, 16);
                }
                return deviceId;
            }
            set
            {
                deviceId = value;
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "device-id"), value ?? string.Empty);
            }
        }

        public static void Reset()
        {
            NetworkAvailable = Environment.GetEnvironmentVariable("DEVICE_NETWORK") != "off";
            Version = "1.0.0";
            UserAgent = "Mozilla/5.0 (Linux; Android 9; Stand-in Device) Mobile";
            ChooserEmail = null;
            Toasts.Clear();
            EmailChooserRequests.Clear();
            EmailsSent.Clear();
            MarketOpened.Clear();
            DirectoriesCreated.Clear();
            SmsDirectoryOpened = 0;
            deviceId = null;
        }

        internal static object Dispatch(string className, string member, object[] args)
        {
            if (className == UtilClass)
                return AndroidUtil(member, args);
            if (className == PlayerClass && member == "currentActivity")
                return activity;
            if (className == ActivityClass && member == "getApplicationContext")
                return context;
            // Runs the runnable at once on the calling thread, unlike Android's runOnUiThread,
            // which queues it to the UI thread when called from any other thread.
            if (className == ActivityClass && member == "runOnUiThread")
            {
                ((AndroidJavaRunnable)args[0])();
                return null;
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + className + "." + member);
        }

        private static object AndroidUtil(string method, object[] args)
        {
            switch (method)
            {
                case "createDirectory":
                    Directory.CreateDirectory((string)args[0]);
                    DirectoriesCreated.Add((string)args[0]);
                    return null;
                case "showEmailChooser":
                    var objectName = (string)args[0];
                    EmailChooserRequests.Add(objectName);
                    var email = ChooserEmail;
                    if (email != null)
                        Engine.Post(() => UnitySendMessage(objectName, "onReceivedEmail", email));
                    return null;
                case "getDeviceId":
                    return DeviceId;
                case "showToast":
                    Toasts.Add((string)args[1]);
                    Debug.Log("Toast: " + args[1]);
                    return null;
                case "isNetworkAvailable":
                    return NetworkAvailable;
                case "encode2Unicode":
                    return Encode((string)args[0]);
                case "openSmsDirectory":
                    SmsDirectoryOpened++;
                    Debug.Log("Android: SMS directory opened");
                    return null;
                case "openPlayMarket":
                    MarketOpened.Add((string)args[1]);
                    Debug.Log("Android: market opened for " + args[1]);
                    return null;
                case "getPackage":
                    return Application.identifier;
                case "getVersionNumber":
                    return Version;
                case "getUserAgent":
                    return UserAgent;
                case "sendEmailMessageTo":
                    EmailsSent.Add(new Email { Subject = (string)args[1], Body = (string)args[2], Recipient = (string)args[3] });
                    Debug.Log("Android: e-mail to " + args[3] + ": " + args[1]);
                    return null;
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + UtilClass + "." + method);
        }

        /// <summary>Like UnityPlayer.UnitySendMessage: to the active object of that name, on the frame loop.</summary>
        private static void UnitySendMessage(string objectName, string method, string value)
        {
            var target = GameObject.Find(objectName);
            if (target is null)
                Debug.LogError("SendMessage: object " + objectName + " not found!");
            else
                target.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>Characters outside ASCII become \uXXXX escapes.</summary>
        private static string Encode(string value)
        {
            if (value == null)
                return null;
            var sb = new StringBuilder();
            foreach (var ch in value)
            {
                if (ch < 128)
                    sb.Append(ch);
                else
                    sb.Append("\\u").Append(((int)ch).ToString("x4"));
            }
            return sb.ToString();
        }
    }
}
