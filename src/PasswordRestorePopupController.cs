/*
 * Shows the address an account is being restored for and lets the user either request a password
 * reset mail or enter a password to sign in with. Start picks the address: the temporary email
 * left by registration, or else the device identifier. Start also shows the close button only when
 * no PrepareApplication is found on the UI root. The password field is disabled and is filled only
 * through the native secure prompt. SetPassword either re-runs application start-up through
 * PrepareApplication or logs in and reloads user data. It then marks the session so that a
 * reopened popup warns of a wrong password.
 */
using System;
using UnityEngine;
using Core;
using BestHTTP.Cookies;
using Core.Server;
using Core.Server.event_system;
using Core.Server.Request;
using Core.Server.Response;
using Core.Server.util;
using UnitySlot;


public class PasswordRestorePopupController : BaseController
{
    public UIInput PasswordInput;
    public UILabel EmailLabel;
    public GameObject CloseBtn;
    private string email;

    private PrepareApplication application;

    private void Start()
    {
        string tempUserEmail = SessionData.Instance.TempUserEmail;
        email = string.IsNullOrEmpty(tempUserEmail) ? session.DeviceIdentifier : tempUserEmail;

        EmailLabel.text = "[" + email + "]";

        GameObject uiRoot = GameObject.Find("UI Root (2D)");
        application = uiRoot != null ? uiRoot.GetComponent<PrepareApplication>() : null;

        CloseBtn.SetActive(application == null);

        PasswordInput.enabled = false;

        // SetPassword sets this flag, so reaching Start again after a password attempt shows the
        // wrong-password toast.
        if (session.ReopenRestorePopup)
        {
            PhoneUtils.ShowToast(Constants.RestoreWrongPasswordMessage);
        }
    }

    public void RestorePassword()
    {        
        if (!string.IsNullOrEmpty(email))
        {
            PopupManager.OpenSystemPopup();
            RestorePasswordRequest request = new RestorePasswordRequest
            {

                Email = email

            };          

            // The system popup opened above is closed on success. Errors go to ParseError with a
            // callback that toasts the 'contact' validation message.
            ServerHelper.SendRequest<PasswordResponse>(request,
                response =>
                {
                    LogUtil.D(Constants.RestorePasswordMessage);
                    PopupManager.CloseSystemPopup();
                    PhoneUtils.ShowToast(Constants.RestorePasswordMessage);
                },
                error =>
                {
                    ParseError(error,
                        () =>
                        {
                            PhoneUtils.ShowToast(error.ValidationErrDesc["contact"].Message);
                        },
                        "notification");
                });
        }
    }

    public void SetPassword()
    {
        string pass = PasswordInput.value;

        if (!string.IsNullOrEmpty(pass))
        {
            PopupManager.OpenSystemPopup();
            // The password is stored before either path runs, and the login path also stores the
            // address as credentialLogin.
            GamePrefs.Add("credentialPassword", pass);
            PasswordInput.value = string.Empty;

            if (application != null)
            {
                SaveCredentials(pass, session.DeviceIdentifier, null);
                PopupManager.CloseAllPopups();

                session.IsLoggedIn = false;
                session.IsLoggedFromRestore = true;

                application.Init();

            }
            else
            {
                GamePrefs.Add("credentialLogin", email);
                // Cookies are cleared so the login below starts without earlier session cookies.
                // Each step then runs in the previous step's callback: login, accept agreement,
                // load user data, fetch bonuses, refresh the top bar, close popups.
                BestHTTP.Cookies.CookieJar.Clear();
                Login(delegate
                {
                    session.IsAcceptAgreement = true;
                    ServerHelper.LoadUserData(delegate
                    {
                        ServerHelper.GetBonuses(delegate
                        {
                            TopBar.Instance.Refresh(false);
                            PopupManager.CloseAllPopups();
                        });
                    });
                });
            }
            session.ReopenRestorePopup = true;
        }
    }

    public void GetSupport(string email)
    {
        PhoneUtils.SendEmailMessageTo(Constants.SupportSubject, string.Empty, "msupport@mobile-games.example");
    }

    public void ShowNativeInput()
    {
        NativeDialogs.Instance.ShowSecurePromptMessageBox(string.Empty, Constants.NativeInputPasswordRestore, string.Empty, new []{Constants.DialogOkayButton, Constants.DialogCancelButton}, false, OnClickAction);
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
                PhoneUtils.ShowToast(Constants.PasswordEmptyError);
                // An empty OK reopens the prompt, so it repeats until a value is given or Cancel
                // is pressed. Cancel leaves the field unchanged.
                ShowNativeInput();
            }
            else
            {
                PasswordInput.value = value.Trim();
            }
        }
    }

}
