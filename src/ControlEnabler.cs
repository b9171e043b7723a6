using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// For restricting functionality(s) depending whether user is using cashier.
/// Could be restrictive (restrict if currently using cashier/real-mode) or not restricted.
/// </summary>
public class ControlEnabler : MonoBehaviour {

	public SettingList Setting;
	public RestrictionList Restriction;
	public bool InvertRestriction;

	private GameObject thisGameObject;
	private BoxCollider thisCollider;

	/// <summary>
	/// Runs on every activation, so the session is re-read each time. Deactivating here keeps the
	/// object hidden until something else activates it again.
	/// </summary>
	private void OnEnable(){
		bool isRealMode = Core.Server.SessionData.Instance.IsRealMode;
		bool isUSD = Core.Server.SessionData.Instance.IsUSD;	
		bool isEnglish = Core.Server.SessionData.Instance.IsEnglish; 	

		thisGameObject = this.gameObject;
		// DisableClick needs a BoxCollider on this same object. Without one, the collider lines
		// throw.
		thisCollider = thisGameObject.GetComponent<BoxCollider>();

		switch (Setting){
		// InvertRestriction is read only under this setting. The currency settings ignore it.
		case SettingList.UseCashierStatus:
			//Check restriction status
			if(Restriction == RestrictionList.DisableObject){
				//Disable/Enable according to condition
				if(InvertRestriction == false){
					thisGameObject.SetActive(isRealMode); 
				}else{
					thisGameObject.SetActive(!isRealMode); 
				}
			}else if(Restriction == RestrictionList.DisableClick){
				//Disable/Enable according to condition
				if(InvertRestriction == false){
					thisCollider.enabled = isRealMode; 
				}else{
					thisCollider.enabled = !isRealMode; 
				}
			}
			break;
		case SettingList.UseCurrency:
			//Check restriction status
			if(Restriction == RestrictionList.DisableObject){
				//Disable if session is using USD
				thisGameObject.SetActive(!isUSD);
			}else if(Restriction == RestrictionList.DisableClick){
				//Disable if session is using USD
				thisCollider.enabled = !isUSD;
			}		
			break;
		// Stays active only when the session is neither USD nor English.
		case SettingList.UseCurrencyAndLanguage:
			//Check restriction status
			if(Restriction == RestrictionList.DisableObject){
				//Disable if session is using USD or Language is English
				thisGameObject.SetActive(!isUSD && !isEnglish);
			}else if(Restriction == RestrictionList.DisableClick){
				//Disable if session is using USD or Language is English
				thisCollider.enabled = !isUSD && !isEnglish;
			}	
			break;
		}
	}
}
