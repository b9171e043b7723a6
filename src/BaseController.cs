/*
 * Runs the startup and authentication steps for scene controllers and keeps their results in the
 * shared SessionData singleton. Each protected step reports completion through a callback, so
 * steps can be chained. Login uses the stored email and password and falls back to Register when
 * the server reports user__not_found. Both save credentials that FastLogin later reuses.
 * ParseError turns server errors into connection popups, native dialogs or a caller-supplied
 * callback. CheckLocalizationGameMode and GetSkin set IsRealMode and IsOfflineMode, which
 * OpenSlotMenu reads to choose the scene.
 */
using System;
using System.Collections.Generic;
using Core.Server;
using Core.Server.Request;
using Core.Server.Response;
using Core.Server.Response.User;
using Core.Server.Settings;
using Slots.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnitySlot;

public abstract class BaseController : MonoBehaviour
{
    /// <summary>
    /// Holds the SessionData singleton; the methods below read and write flags on it that other
    /// code shares.
    /// </summary>
    protected SessionData session = SessionData.Instance;

    private Dictionary<string, bool> domains;
    private bool CheckDomains;

    private void Start ()
    {
        // Frees assets that nothing references any more, so leftovers from the previous scene are
        // released when this controller starts.
        Resources.UnloadUnusedAssets ();
    }

    // Update is called once per frame
    void Update ()
    {
        // While no web view is open, a portrait or unknown orientation is corrected every frame
        // through PhoneUtils.ChangeOrientation(true); while a web view is open the orientation is
        // left alone.
        if (!SessionData.Instance.IsWebViewOpened)
        {
            if (Screen.orientation == ScreenOrientation.Portrait
                || Screen.orientation == ScreenOrientation.PortraitUpsideDown
                || Screen.orientation == ScreenOrientation.Unknown)
                PhoneUtils.ChangeOrientation (true);
        }
    }

    /// <summary>
    /// Closes every popup and sets CheckDomains. ParseError calls Init again when the user
    /// dismisses an access_denied dialog, so an override is re-entered from that path too.
    /// </summary>
    public virtual void Init ()
    {
        PopupManager.CloseAllPopups ();
        CheckDomains = true;
        LogUtil.D ("CheckDomains => " + CheckDomains);
    }

    #region Auth

    /// <summary>
    /// Re-authenticates with the fast key and login stored by SaveCredentials, using the device
    /// identifier when no login is stored. failed runs when the reply has no login, or when the
    /// error is a 401 or one of the two invalid-login codes. Any other error goes to ParseError,
    /// and then neither callback runs.
    /// </summary>
    protected void FastLogin (Action success, Action failed)
    {
        var udid = GamePrefs.GetString ("credentialUdid");
        if (string.IsNullOrEmpty (udid))
            udid = session.DeviceIdentifier;

        var loginRequest = new FastLoginRequest
        {
            FKey = GamePrefs.GetString ("credential"),
            Login = udid
        };

        ServerHelper.SendRequest<AuthData> (loginRequest, data =>
        {
            if (string.IsNullOrEmpty (data.Login))
            {
                failed.Invoke ();
                return;
            }

            // Stores the returned key and login, so the next FastLogin sends the refreshed pair.
            SaveCredentials (
                data.FKey,
                data.Login
            );
            PopupManager.CloseAllPopups ();
            success.Invoke ();
        }, error =>
        {
            if (error.State == 401 || error.ContainCode ("user__login_invalid_login", "validation__invalid_param"))
            {
                failed.Invoke ();
                return;
            }

            ParseError (error);
        });
    }

    /// <summary>
    /// When no password is stored, Login generates one from the stored email and the device
    /// identifier. The email is sent only when it passes validation; otherwise the request
    /// identifies the user by the device alone.
    /// </summary>
    protected void Login (Action listener)
    {
        var udid = session.DeviceIdentifier;
        var password = GamePrefs.GetString ("credentialPassword");
        var email = GamePrefs.GetString ("credentialLogin");
        password = string.IsNullOrEmpty (password) ? StringUtil.GeneratePassword (email, udid) : password;

        LoginRequest request;

        if (!string.IsNullOrEmpty (email) && StringUtil.ValidateEmail (email))
        {
            request = new LoginRequest
            {
                Email = email,
                Udid = udid,
                Password = password
            };
        }
        else
        {
            request = new LoginRequest
            {
                Udid = udid,
                Password = password
            };
        }

        PopupManager.CloseAllPopups ();
        ServerHelper.SendRequest<AuthData> (
            request,
            data =>
            {
                // Saves the password that was sent, so the next Login reuses it instead of
                // generating a new one.
                if (!string.IsNullOrEmpty (password))
                {
                    GamePrefs.Add ("credentialPassword", password);
                }

                SaveCredentials (data.FKey, data.Login);
                session.IsLoggedIn = true;
                session.IsRegistered = true;
                // An account reached through restore is marked as having accepted the agreement.
                if (session.IsLoggedFromRestore)
                {
                    session.IsAcceptAgreement = true;
                }

                listener.Invoke ();
            },
            error =>
            {
                // An unknown user is registered instead, and listener runs once registration
                // succeeds. Invalid-login or invalid-parameter errors open the password restore
                // popup through ParseError.
                if (error.ContainCode ("user__not_found"))
                {
                    Register (listener);
                }
                else
                {
                    ParseError (error, () =>
                        PopupManager.Open ("PasswordRestorePopup"), "user__login_invalid_login", "validation__invalid_param");
                }
            }
        );
    }

    /// <summary>
    /// Registers the device as a new user, with the device identifier as both udid and email and a
    /// password generated without an email. Referral comes from the stored install referrer, or
    /// from the slot variables when none is stored.
    /// </summary>
    protected void Register (Action listener)
    {
        var udid = session.DeviceIdentifier;
        var referrer = PlayerPrefs.GetString ("googleReferrer");
        var transactionId = PlayerPrefs.GetString ("realTransactionId", string.Empty);
        var tr = PlayerPrefs.GetString ("googleReferrerTr", string.Empty);
        var password = StringUtil.GeneratePassword (null, udid);
        var registerRequest = new RegisterRequest
        {
            Udid = udid,
            Email = udid,
            Password = password,
            Referral = string.IsNullOrEmpty (referrer) ? session.SlotVariables.Referral : referrer,
            TransactionId = transactionId,
            Tr = tr
        };

        PopupManager.CloseAllPopups ();
        // If the account already exists, the error path opens the password restore popup through
        // ParseError.
        ServerHelper.SendRequest<AuthData> (
            registerRequest,
            data =>
            {
                SaveCredentials (data.FKey, data.Login);
                if (!string.IsNullOrEmpty (password))
                {
                    GamePrefs.Add ("credentialPassword", password);
                }

                // CanChangeReferrer and CanChangeTransactionId are set only when that value was
                // missing at registration.
                if (string.IsNullOrEmpty (referrer))
                {
                    session.CanChangeReferrer = true;
                }

                if (string.IsNullOrEmpty (transactionId))
                {
                    session.CanChangeTransactionId = true;
                }

                listener.Invoke ();
            },
            error => ParseError (error, () =>
                PopupManager.Open ("PasswordRestorePopup"), "validation__userreg_param_exists")
        );
    }

    #endregion

    /// <summary>
    /// Checks conditions in a fixed order and acts on the first match. No network shows the
    /// lost-connection popup, in its Demo variant outside real mode. access_denied shows a dialog
    /// that reruns Init, and banned shows a dialog that quits the application. A match with any of
    /// codes runs callback, if one was given. Anything else shows the lost-connection popup.
    /// </summary>
    protected void ParseError (ErrorData error, Action callback = null, params string[] codes)
    {
        LogUtil.D ("[BaseController] parse error => " + error);
        // The system popup is closed before a new popup or dialog is shown.
        PopupManager.CloseSystemPopup ();

        if (!PhoneUtils.IsNetworkAvailable ())
            PopupManager.Open (session.IsRealMode ? "LostConnection" : "LostConnectionDemo");

        else if (error.ContainCode ("access_denied"))
        {
            var errorData = error.GetErrorByCode ("access_denied");
            NativeDialogs.Instance.ShowMessageBox (Constants.TitleError, errorData.Message,
                new [] { Constants.DialogOkayButton }, false, v => Init ());
        }
        else if (error.ContainCode ("banned"))
        {
            var errorData = error.GetErrorByCode ("access_denied") ?? error.GetErrorByCode ("banned");
            NativeDialogs.Instance.ShowMessageBox (Constants.BanTitle, string.Format (Constants.BanMessage, errorData.Message),
                new [] { Constants.DialogCloseButton }, false, v =>
            {
                NotificationCenter.Instance.SuppressWPPopup (false);
                Application.Quit ();
            });
        }
        else if (codes != null && error.ContainCode (codes))
        {
            if (callback != null)
                callback ();
        }
        else
        {
            PopupManager.Open (session.IsRealMode ? "LostConnection" : "LostConnectionDemo");
        }
    }

    /// <summary>
    /// Stores the fast key and login that FastLogin reads and marks the session registered and
    /// logged in. The email is written only when it is non-null, so calls without it keep any
    /// stored credentialLogin.
    /// </summary>
    protected void SaveCredentials (string fastKey, string login, string email = null)
    {
        if (email != null)
        {
            GamePrefs.Add ("credentialLogin", email);
        }

        GamePrefs.Add ("credentialUdid", login);
        GamePrefs.Add ("credential", fastKey);
        session.IsRegistered = true;
        session.IsLoggedIn = true;
    }

    /// <summary>
    /// Sets real mode when the app settings text contains the slotmenu_info_box_all_winnings key,
    /// and offline demo mode otherwise. With no network, or when the download fails, it falls back
    /// to offline demo mode. listener runs in every branch.
    /// </summary>
    protected void CheckLocalizationGameMode (Action listener)
    {
        if (!PhoneUtils.IsNetworkAvailable ())
        {
            session.IsRealMode = false;
            session.IsOfflineMode = true;
            LogUtil.D ("[BaseController] Load offline mode");
            listener.Invoke ();
            return;
        }

        // The application identifier has its dots replaced by underscores, e.g. com.example.app
        // becomes com_example_app, and is combined with the short platform name.
        var url = string.Format (Constants.APP_SETTING_URL, Application.identifier.Replace (".", "_"), session.ShortedPlatform);
        LogUtil.D ("[BaseController] Load localization game mode");
        SlotsServerClient.Instance.DownloadSettings (new Core.Server.http.impl.DownloadFileRequest (url), response =>
        {
            LogUtil.D ("[BaseController] Success load localization game mode");
            var isRealMode = response.GetBodyAsText ().Contains ("slotmenu_info_box_all_winnings");
            session.IsRealMode = isRealMode;
            session.IsOfflineMode = !isRealMode;
            listener.Invoke ();
        }, error =>
        {
            // Lost-connection popups are closed, so a failed download quietly leads to demo mode.
            PopupManager.Close ("LostConnection");
            PopupManager.Close ("LostConnectionDemo");
            session.IsRealMode = false;
            session.IsOfflineMode = true;
            LogUtil.D ("[BaseController] Failed load localization game mode");
            listener.Invoke ();
        });
    }

    /// <summary>
    /// Reads AutoTermsEnabled (default false) and TermsVersion (default null) from the game
    /// property file into the session. callback runs whether the download succeeds, fails or is
    /// skipped for lack of network. LoadTerms reads the TermsVersion set here, so it has to run
    /// after this callback.
    /// </summary>
    protected void DownloadGameProperty (Action callback)
    {
        if (!PhoneUtils.IsNetworkAvailable ())
        {
            callback.Invoke ();
            return;
        }

        var url = string.Format (Constants.GAME_DATA, Application.identifier.Replace (".", "_"), session.ShortedPlatform);
        LogUtil.D ("[BaseController] Load game property");
        SlotsServerClient.Instance.SendDownloadTextFileRequest (new Core.Server.http.impl.DownloadFileRequest (url), response =>
        {
            var properties = new Utils.Properties (response.GetBodyAsText ());
            session.AutoTermsEnabled = properties.GetBool ("AutoTermsEnabled", false);
            session.TermsVersion = properties.GetString ("TermsVersion", null);
            LogUtil.D (string.Format ("[BaseController] Success load game properties: AutoTermsEnabled: {0}, TermsVersion: {1}",
                session.AutoTermsEnabled, session.TermsVersion));
            callback.Invoke ();
        }, error =>
        {
            LogUtil.D ("[BaseController] Failed load game properties");
            callback.Invoke ();
        });
    }

    /// <summary>
    /// Downloads the terms for session.TermsVersion and loads them into Localization as CSV. The
    /// download is skipped with no network or no version, and callback runs in every branch.
    /// </summary>
    protected void LoadTerms (Action callback)
    {
        if (PhoneUtils.IsNetworkAvailable () && !string.IsNullOrEmpty (session.TermsVersion))
        {
            var url = string.Format (Constants.TERMS_DATA, session.TermsVersion);
            LogUtil.D ("[BaseController] Load application terms");
            SlotsServerClient.Instance.SendDownloadTextFileRequest (new Core.Server.http.impl.DownloadFileRequest (url), response =>
            {
                Localization.LoadCSV (response.GetBodyAsBinary (), true);
                LogUtil.D ("[BaseController] Success load application terms: ");
                callback.Invoke ();
            }, error =>
            {
                LogUtil.D ("[BaseController] Failed load application terms");
                callback.Invoke ();
            });
        }
        else
        {
            callback.Invoke ();
        }
    }

    protected void GetSkin (Action listener)
    {
        // The skin request runs only in real mode and can switch to demo. On error the mode stays
        // as it is.
        if (session.IsRealMode)
        {
            ServerHelper.SendRequest (new SkinRequest (session.DeviceIdentifier), (UserSkin data) =>
            {
                // When data.Origin is true, real mode is kept; when it is false, the session
                // switches to offline demo mode.
                session.IsRealMode = data.Origin;
                session.IsOfflineMode = !data.Origin;
                listener.Invoke ();
            }
            , (err) =>
            {
                LogUtil.D ("[BaseController] Failed load game skin");
                listener.Invoke ();
            });

            return;
        }

        listener.Invoke ();
    }

    protected void OpenSlotMenu ()
    {
        // The Demo scene loads when offline or not in real mode; only online real mode loads the
        // plain Slotmenu scene.
        var sceneSuffix = session.IsOfflineMode || !session.IsRealMode ? "Demo" : string.Empty;
        SceneManager.LoadScene ("Slotmenu" + sceneSuffix);
    }
}
