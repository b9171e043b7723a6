using System;
using UnityEngine;

namespace UnitySlot {
	/// <summary>
	/// Definition for common utilities used by Android Phone devices.
	/// </summary>
	public static class PhoneUtils {
		static AndroidJavaClass AndroidUtilClass;
		static AndroidJavaClass UnityPlayer;
		static AndroidJavaObject CurrentActivity;
		static AndroidJavaObject CurrentContext;
		private static ScreenOrientation currentOrientation;

		// Constants
		private const string DevelopEmail = "user_android@noemail.com";

		// Fields
		static ScreenOrientation lastOrientation;

		/// <summary>
		/// Runs once, on first use of any member, and sets every Java handle the methods rely on.
		/// The thread is attached to the JVM before any Java class lookup. If any lookup throws,
		/// the type stays unusable for the rest of the process.
		/// </summary>
		static PhoneUtils () {
			// Attach the current thread to the JVM
			AndroidJNI.AttachCurrentThread ();

			// Get the classes from the Java side
			AndroidUtilClass = new AndroidJavaClass ("com.android.support.v7.utils.AndroidUtil");

			// Get the classes from the Java side
			UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");

			// Read the current activity from the Java class static field
			CurrentActivity = UnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");

			// Get Android context object from the Java side
			CurrentContext = CurrentActivity.Call<AndroidJavaObject> ("getApplicationContext");
		}

		/// <summary>
		/// Gets the documents path.
		/// </summary>
		public static string GetPhoneDocumentsPath () {
			string phonePath = Application.persistentDataPath;
			// Replaces the last path segment with "slots", so "a/b/files" becomes "a/b/slots". A
			// path without '/' makes Substring throw.
			phonePath = phonePath.Substring (0, phonePath.LastIndexOf ('/')) + "/slots";

			// Check the slots directory on mobile
			CreateDirectory (phonePath);
			return phonePath;
		}

		/// <summary>
		/// Create a directory inside the string path.
		/// </summary>
		public static void CreateDirectory (string path) {
			AndroidUtilClass.CallStatic ("createDirectory", path);
		}

		/// <summary>
		/// Get the byte array from a string.
		/// </summary>
		/// <returns>The bytes.</returns>
		/// <param name="str">String.</param>
		public static byte[] GetBytes (string str) {
			// Copies the raw UTF-16 code units at two bytes per char, so "ab" gives 4 bytes in
			// machine byte order. A null string throws.
			byte[] chars = new byte[str.Length * sizeof (char)];
			Buffer.BlockCopy (str.ToCharArray (), 0, chars, 0, chars.Length);
			return chars;
		}

		/// <summary>
		/// Execute Android method to show email options
		/// </summary>
		public static void showEmailChooser (string objectName, string message = null) {
			AndroidUtilClass.CallStatic ("showEmailChooser", new object[] { objectName, CurrentActivity, message });
		}

		/// <summary>
		/// Gets the device ID.
		/// </summary>
		/// <returns>The device ID.</returns>
		public static string GetDeviceId () {
			string id = AndroidUtilClass.CallStatic<string> ("getDeviceId", CurrentContext);
			LogUtil.D (string.Format ("Device ID [{0}]", id));

			return id;
		}

		/// <summary>
		/// Shows the toast.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="longDuration">If set to <c>true</c> long duration.</param>
		public static void ShowToast (string message, bool longDuration = true) {
			// Android UI work has to run on the activity's UI thread, so the call is posted there.
			// This method returns before the toast is shown.
			CurrentActivity.Call ("runOnUiThread", new AndroidJavaRunnable (() => {
				AndroidUtilClass.CallStatic ("showToast", new object[] { CurrentActivity, message, longDuration });
			}));
		}

		/// <summary>
		/// Determines if it is network available.
		/// </summary>
		/// <returns><c>true</c> if this instance is network available; otherwise, <c>false</c>.</returns>
		public static bool IsNetworkAvailable () {
			bool connection = true;
			connection = AndroidUtilClass.CallStatic<bool> ("isNetworkAvailable", CurrentContext);
			LogUtil.D ("Internet connection available => " + connection.ToString ());

			return connection;
		}

		/// <summary>
		/// Gets the i OS version.
		/// </summary>
		/// <returns>The i OS version.</returns>
		public static float GetiOSVersion () {
			float retValue = -1;
			string versionString = SystemInfo.operatingSystem.Replace ("iPhone OS ", string.Empty);
			// Only the major number is parsed, so "iPhone OS 10.3" gives 10. TryParse always
			// overwrites the -1, leaving 0 when parsing fails.
			float.TryParse (versionString.Split ('.')[0], out retValue);

			return retValue;
		}

		/// <summary>
		/// Encodes the string to unicode global standard encoding.
		/// </summary>
		/// <returns>The string to unicode.</returns>
		/// <param name="value">Value to Encode.</param>
		public static string EncodeToUnicode (string value) {
			string message = AndroidUtilClass.CallStatic<string> ("encode2Unicode", value);
			LogUtil.D (string.Format ("Encode param source [{0}] => Encode param result [{1}]", value, message));

			return message;
		}

		/// <summary>
		/// Opens the device SMS directory.
		/// </summary>
		public static void OpenSmsDirectory () {
			CurrentActivity.Call ("runOnUiThread", new AndroidJavaRunnable (() => {
				AndroidUtilClass.CallStatic ("openSmsDirectory", new object[] { CurrentActivity });
			}));
		}

		public static void OpenAppMarket (string appId) {
			CurrentActivity.Call ("runOnUiThread", new AndroidJavaRunnable (() => {
				AndroidUtilClass.CallStatic ("openPlayMarket", new object[] { CurrentActivity, appId });
			}));
		}

		/// <summary>
		/// Gets the package from Android Device.
		/// </summary>
		/// <returns>The android package.</returns>
		public static string GetPackage () {
			return AndroidUtilClass.CallStatic<string> ("getPackage", CurrentContext);
		}

		/// <summary>
		/// Gets the application version.
		/// </summary>
		/// <returns>The application version.</returns>
		public static string GetApplicationVersion () {
			string appVersion = "1.0.0";
			appVersion = AndroidUtilClass.CallStatic<string> ("getVersionNumber", CurrentContext);
			LogUtil.D ("Application version => " + appVersion);

			// The version from Java fills the {0} placeholder of Constants.ApplicationVersion.
			return string.Format (Constants.ApplicationVersion, appVersion);
		}

		/// <summary>
		/// Changes the orientation.
		/// </summary>
		public static void ChangeOrientation (bool landscape) {
			// The orientation is saved only when switching to portrait. A switch to landscape
			// before any portrait switch restores the field's default value.
			if (!landscape) {
				currentOrientation = Screen.orientation;
			}

			Screen.autorotateToPortrait = !landscape;
			// Upside-down portrait is never allowed, whichever mode is chosen.
			Screen.autorotateToPortraitUpsideDown = false;
			Screen.autorotateToLandscapeLeft = landscape;
			Screen.autorotateToLandscapeRight = landscape;

			if (landscape) {
				Screen.orientation = currentOrientation;
			}

			// This is set last, so rotation is limited by the autorotate flags above. For
			// landscape it comes after the saved orientation has been applied.
			Screen.orientation = ScreenOrientation.AutoRotation;
		}

		/// <summary>
		/// Gets the device unique identifier.
		/// </summary>
		/// <returns>The device unique identifier.</returns>
		public static string GetDeviceUniqueIdentifier () {
			return SystemInfo.deviceUniqueIdentifier;
		}

		/// <summary>
		/// Gets the name of the device description.
		/// </summary>
		/// <returns>The device description.</returns>
		public static string GetDeviceInfo () {
			string GMT = TimeZone.CurrentTimeZone.StandardName;
			string uaFormat = string.Format ("[{0}GMT{1}]", DateTime.UtcNow.ToString ("HH:mm:ss"), GMT);

			string protocol = "local_unity_editor/" + uaFormat;
			protocol = AndroidUtilClass.CallStatic<string> ("getUserAgent", CurrentContext);

			return protocol;
		}

		/// <summary>
		/// Sends the button email message.
		/// </summary>
		/// <param name="subject">Email subject.</param>
		/// <param name="messageBody">Email body.</param>
		/// <param name="recipient">Email recipient.</param>
		public static void SendEmailMessageTo (string subject, string messageBody, string recipient) {
			AndroidUtilClass.CallStatic ("sendEmailMessageTo", new object[] { CurrentActivity, subject, messageBody, recipient });
		}
	}
}
