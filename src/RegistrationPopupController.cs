/*
 * Asks the user for an email address to register the account, with wording chosen by the session's
 * registration type. A terms-agreement checkbox gates the continue button. The email field is
 * disabled and is filled from a native chooser. ContinueRegistration validates the address and
 * sends it to the server. An address that already exists hands over to the password-restore popup
 * through session.TempUserEmail. The checkbox state is kept in session.SessionAcceptAgreement
 * until the agreement is accepted, and is restored when the settings popup reports that it closed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.Server;
using Core.Server.util;
using UnitySlot;
using Core.Server.event_system;
using Core.Server.Response;

public class RegistrationPopupController : BaseController
{
    public UIInput EmailInput;
    public UILocalize TitleLocalize;
    public UILocalize MainTextLocalize;
    public UIButton ContinueBtn;
    public UIToggle AcceptAgreementCheckbox;
    private void Start()
    {
        session.SessionAcceptAgreement = session.AutoTermsEnabled;

        EmailInput.enabled = false;
        // Any other type leaves the keys already set on the components.
        switch (session.RegistrationPopupType)
        {
            case RegistrationType.Billing:

                TitleLocalize.key = "popup_registration_title";
                MainTextLocalize.key = "popup_registration_text";
                break;

            case RegistrationType.Support:

                TitleLocalize.key = "popup_registration_title";
                MainTextLocalize.key = "popup_registration_support_text";
                break;

            case RegistrationType.Settings:

                TitleLocalize.key = "popup_registration_title";
                MainTextLocalize.key = "popup_registration_settings_text";
                break;

            default:
                break;
        }

        // This listener is removed again in OnDestroy, together with the checkbox handler.
        EventMessenger.Instance.AddListener("cashOut_settingsPopupClosed", OnSettingsPopupClosed);

        if (AcceptAgreementCheckbox != null)
        {
            AcceptAgreementCheckbox.startsActive = session.SessionAcceptAgreement;
        }
        EventDelegate.Add(AcceptAgreementCheckbox.onChange, ChangeApplyButtonState);
    }

    public void ContinueRegistration()
    {
        if (StringUtil.ValidateEmail(EmailInput.value))
        {
            PopupManager.OpenSystemPopup();
            // The agreement is marked accepted before the request, so ChangeApplyButtonState keeps
            // the checkbox on from then on.
            session.IsAcceptAgreement = true;
            ServerHelper.ChangeEmail(EmailInput.value, delegate
            {
                TopBar.Instance.Refresh(false);
                PopupManager.CloseSystemPopup();
                
                // Broadcast only when a listener for the event is registered.
                if (EventMessenger.Instance.IsEventExist("settigsPopup_changeEmail"))
                {
                    EventMessenger.Instance.Broadcast("settigsPopup_changeEmail", EmailInput.value);
                }
            },
            delegate(ErrorData error)
            {
                PopupManager.CloseSystemPopup();
                if (error.ContainCode("validation__data_exists"))
                {
                    // PasswordRestorePopupController reads this address in Start.
                    session.TempUserEmail = EmailInput.value;
                    PopupManager.Open("PasswordRestorePopup");
                }
                else if (error.ContainCode("validation__invalid_param") && error.ContainMessage("Email is not valid"))
                {
                    LogUtil.D(Constants.EmailFieldError);
                    PhoneUtils.ShowToast(Constants.EmailFieldError);
                }
                else
                {
                    PhoneUtils.ShowToast(Constants.DefaultErrorMessage);
                }
            });

        }
        else
        {
            LogUtil.D(Constants.EmailFieldError);
            PhoneUtils.ShowToast(Constants.EmailFieldError);
        }
    }

    public void ShowNativeInput()
    {
        PhoneUtils.showEmailChooser(gameObject.name, null);
    }
    private void OnClickAction(string value, string button)
    {
        OnClickActionEnd(value, button);
    }

    private void OnClickActionEnd(string value, string button)
    {
        if (button.Equals(Constants.DialogOkayButton))
        {
            if (string.IsNullOrEmpty(value))
            {
                PhoneUtils.ShowToast(Constants.EmailFieldError);
                // An empty OK reopens the email chooser until a value is given or Cancel is
                // pressed.
                ShowNativeInput();
            }
            else
            {
                EmailInput.value = value.Trim();
            }
        }
    }
    /// <summary>
    /// Copies a non-empty address into the field and ignores an empty one.
    /// </summary>
    private void onReceivedEmail(string response)
    {
        if (!string.IsNullOrEmpty(response))
        {
            EmailInput.value = response;
        }
    }

    public void OnOpenUserAgreementSettings()
    {
        // The tab index is stored before the settings popup opens.
        GamePrefs.Add("SettingsActiveTab",2);
        PopupManager.Open("Setting");
    }
    private void OnDestroy()
    {
        EventMessenger.Instance.RemoveListener("cashOut_settingsPopupClosed", OnSettingsPopupClosed);
        EventDelegate.Remove(AcceptAgreementCheckbox.onChange, ChangeApplyButtonState);
    }
    private void OnSettingsPopupClosed()
    {
        // Once the agreement is accepted the checkbox shows true. Otherwise it returns to the
        // choice held for this session.
        if (session.IsAcceptAgreement)
        {
            AcceptAgreementCheckbox.value = session.IsAcceptAgreement;
        }
        else
        {
            AcceptAgreementCheckbox.value = session.SessionAcceptAgreement;
        }
    }

    private void ChangeApplyButtonState()
    {
        // After acceptance, the checkbox is forced back on and Continue stays enabled. Before
        // acceptance, the checkbox records the session choice and that choice enables or disables
        // Continue.
        if (session.IsAcceptAgreement)
        {
            AcceptAgreementCheckbox.value = true;
            ContinueBtn.isEnabled = true;
        }
        else
        {
            session.SessionAcceptAgreement = AcceptAgreementCheckbox.value;
            ContinueBtn.isEnabled = session.SessionAcceptAgreement;
        }
    }
}
