/*
 * Receives AppsFlyer conversion data as a JSON string and, for non-organic installs, passes a
 * campaign referrer and a click id on to the game server with retries. didReceiveConversionData
 * parses the JSON and stores both values in fields. It also sets the session flags
 * CanChangeReferrer and CanChangeTransactionId. UpdateData then loops while either flag is set,
 * and the server callbacks clear a flag once its request succeeds. Start sets up the SDK unless
 * the session is offline.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

public class AdManager: BaseController {
}

namespace Analytics {
	/// <summary>
	/// Class <c>AppsFlyerController</c> is responsible for AppsFlyer data reception
	/// </summary>
	public class AppsFlyerController : BaseController {

		/// <summary>
		/// The counter starts at 1 and the loop needs counter &lt; 5, so UpdateData makes at most 4
		/// passes, 5 seconds apart.
		/// </summary>
		const int MAX_COUNTER = 5;

		string Referrer;
		string TransactionId;
		long countLaunch;

		void Awake() {
			countLaunch = GamePrefs.GetLong("launchCount", 0);
			DontDestroyOnLoad(this);
			LogUtil.D("[AppsFlyerController] countLaunch => " + countLaunch);
		}

		void Start() {
			if (session.IsOfflineMode) {
				return;
			}
			string key = "YOUR_APPSFLYER_DEV_KEY";
			LogUtil.D("[AppsFlyerController] develop key set");
			AppsFlyer.setAppsFlyerKey(key);
			AppsFlyer.setAppID(Application.identifier);
			StartCoroutine(GetConversionData());
		}

		IEnumerator GetConversionData() {
			for (int i = 0; i < 4; i++) {
				if (session.CanChangeReferrer ||
					session.CanChangeTransactionId) {
					break;
				}
				yield return new WaitForSeconds(30);
			}
			yield return null;
		}
		void CallReceiveConversionData(string s) {
		}
		public void didReceiveConversionData(string conversionData) {
			var cd = JsonConvert.DeserializeObject<Data.ConversionData>(conversionData, ServerHelper.jsonSettings);

			// Data that fails to parse, or whose status is anything other than "Non-organic",
			// leaves both flags unchanged and starts no retries.
			if (cd != null && cd.Status.Equals("Non-organic")) {
				print(cd.ToString());
				if (!String.IsNullOrEmpty(cd.GetReferrer)) {
					Referrer = cd.GetReferrer;
					session.CanChangeReferrer = true;
				} else {
					session.CanChangeReferrer = false;
				}

				// The literal "{clickid}", in any letter case, counts as having no click id.
				if (!String.IsNullOrEmpty(cd.ClickId) && !cd.ClickId.Equals("{clickid}", StringComparison.OrdinalIgnoreCase)) {
					TransactionId = cd.ClickId;
					session.CanChangeTransactionId = true;
				} else {
					session.CanChangeTransactionId = false;
				}
				StartCoroutine(UpdateData());
			}
		}

		IEnumerator UpdateData() {
			var counter = 1;
			while (counter < MAX_COUNTER && (session.CanChangeReferrer || session.CanChangeTransactionId)) {
				LogUtil.D("Trying update referrer and transaction id. Retry count => " + counter);
				if (session.CanChangeReferrer &&
					!String.IsNullOrEmpty(Referrer)) {

					var referrer = Referrer;
					var changeReferrerWithTransactionId = false;
					if (session.CanChangeTransactionId && !String.IsNullOrEmpty(TransactionId)) {
						// When a click id exists, it is sent in place of the referrer, and the flag
						// tells the server which of the two it is receiving.
						referrer = TransactionId;
						changeReferrerWithTransactionId = true;
					}
					// The loop does not wait for this callback. The flag is checked again on the
					// next pass, so the request is sent again on each pass until a success clears
					// the flag.
					ServerHelper.ChangeReferrer(referrer, changeReferrerWithTransactionId, (success) => {
						if (success) {
							// This stores the value that was actually sent, which is the click id
							// when one replaced the referrer.
							PlayerPrefs.SetString("googleReferrer", referrer);
							session.CanChangeReferrer = false;
						}
					});
				}

				if (session.CanChangeTransactionId &&
					!String.IsNullOrEmpty(TransactionId)) {
					// For the partner campaign the flag is cleared without calling the server.
					if (!String.Equals(Referrer, "samplepartner", StringComparison.OrdinalIgnoreCase)) {
						ServerHelper.ChangeTransactionId(TransactionId, (success) => {
							if (success) {
								PlayerPrefs.SetString("realTransactionId", TransactionId);
								session.CanChangeTransactionId = false;
							}
						});
					} else {
						session.CanChangeTransactionId = false;
					}
				}
				counter += 1;
				yield return new WaitForSeconds(5);
			}
			yield return 0;
		}
	}
}

namespace Analytics.Data {
	/// <summary>
	/// Class <c>ConversionData</c> is responsible for AppsFlyer data modeling
	/// </summary>
	public class ConversionData {
		[JsonProperty(PropertyName = "af_status")]
		public string Status { get; set; }
		[JsonProperty(PropertyName = "click_time")]
		public string ClickTime { get; set; }
		[JsonProperty(PropertyName = "campaign")]
		public string Referrer { get; set; }
		[JsonProperty(PropertyName = "clickid")]
		public string ClickId { get; set; }
		[JsonProperty(PropertyName = "install_time")]
		public string InstallTime { get; set; }

		public string GetReferrer {
			get {
				// The campaign field is read as Base64 text, and this property returns the decoded
				// form.
				return StringUtil.FromBase64(Referrer);
			}
		}

		public override string ToString() {
			return string.Format("ConversionData => Click time {0}, encoded referrer: {1}, decoded referrer: {2}, click id: {3}, install time: {4}", ClickTime, Referrer, GetReferrer, ClickId, InstallTime);
		}
	}
}
