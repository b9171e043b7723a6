/*
 * Runs a support-request form with a subject chosen from two fixed options, a name and a message.
 * Each is filled through native picker or prompt dialogs, not the disabled NGUI inputs. Send first
 * redirects unregistered users to the registration popup. It then validates both fields, looks up
 * the full subject text for the shown short subject and posts the request through ServerHelper.
 * The short subject constants are both the keys of subjects and the entries of subjectsArray. The
 * popup list, the native picker and the lookup in Send therefore all match on the same strings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;
using Core.Server;
using Core.Server.util;
using UnitySlot;
public class SupportController : MonoBehaviour
{
    public UIPopupList SubjectsPopup;
    public Transform NameInputTransform;
    public Transform MessageInputTransform;
    public UILabel CurrentSubject;

    private UIInput nameInput;
    private UIInput messageInput;
    private string userName;

    private SessionData session = SessionData.Instance;

    Dictionary<string, string> subjects = new Dictionary<string, string>();

    private string[] subjectsArray = new string[2];

    void Start()
    {
        // Each short subject shown to the user maps to the longer subject text sent to the server.
        subjects.Add(Constants.SupportShortSubject1, "Вопрос администрации сайта");
        subjects.Add(Constants.SupportShortSubject2, "Вопрос технической службе поддержки");
        SubjectsPopup.items = new List<string>(subjects.Keys);
        SubjectsPopup.value = SubjectsPopup.items[0];
        LogUtil.D(this, string.Format("Current subject: [{0}]", CurrentSubject.text));
        messageInput = MessageInputTransform.GetComponent<UIInput>();
        nameInput = NameInputTransform.GetComponent<UIInput>();
        // Prefilled from the profile's first name, or left empty.
        userName = !string.IsNullOrEmpty(session.FirstName) ? session.FirstName : string.Empty;
        nameInput.value = userName;

        SubjectsPopup.enabled = false;
        nameInput.enabled = false;
        messageInput.enabled = false;

        subjectsArray[0] = Constants.SupportShortSubject1;
        subjectsArray[1] = Constants.SupportShortSubject2;
    }

    public void NameSubmit()
    {
    }
    public void OnInputName()
    {
        NativeDialogs.Instance.ShowPromptMessageBox(string.Empty, Constants.NativeInputNameHeader, nameInput.value, new[] { Constants.DialogOkayButton, Constants.DialogCancelButton }, false,
                                                    OnNameOK);
    }
    private void OnNameOK(string value, string button)
    {
        OnNameOKEnd(value, button);
    }
    private void OnNameOKEnd(string value, string button)
    {
        if (button.Equals(Constants.DialogOkayButton))
        {
            // Whitespace-only names are rejected and the prompt reopens. An accepted name is
            // stored untrimmed.
            if (string.IsNullOrEmpty(value.Trim()))
            {
                PhoneUtils.ShowToast(Constants.SupportNameFieldError);
                OnInputName();
            }
            else
            {
                PopupManager.CloseSystemPopup();
                nameInput.value = value;
            }
        }
    }
    public void OnSubjectPicker()
    {
        // The picker rect is half the screen wide and width/14 tall, centered horizontally.
        // Integer division applies, so a 1080-wide screen gives 540 by 77 at x 270, y 77.
        float width = Screen.width / 2;
        float height = Screen.width / 14;
        Rect rect = new Rect((Screen.width - width) / 2, height, width, height);
        // The current subject is preselected, or the first one if the label matches none.
        var subjectIndex = Array.IndexOf(subjectsArray, CurrentSubject.text);
        NativePicker.Instance.ShowSimplePicker(rect, subjectsArray, subjectIndex > -1 ? subjectIndex : 0, Constants.SupportSubjectField, Constants.DialogCancelButton, Constants.DialogOkayButton, null, OnSelectAction, OnCancelAction);
    }
    private void OnSelectAction(long index)
    {
        OnSelectActionEnd(index);
    }
    private void OnSelectActionEnd(long index)
    {
        SubjectsPopup.value = subjectsArray[index];
        LogUtil.D(this, string.Format("Current subject: [{0}]", CurrentSubject.text));
    }
    protected void OnCancelAction()
    {
    }
    public void MessageSubmit()
    {
    }

    public void OnInputMessage()
    {
        NativeDialogs.Instance.ShowPromptMessageBox(string.Empty, Constants.SupportMessageField, messageInput.value, new[] { Constants.DialogOkayButton, Constants.DialogCancelButton }, false,
                                                    OnMessageOK);
    }
    private void OnMessageOK(string value, string button)
    {
        OnMessageOKEnd(value, button);
    }
    private void OnMessageOKEnd(string value, string button)
    {
        if (button.Equals(Constants.DialogOkayButton))
        {
            // The prompt needs at least 11 characters after trimming, and shorter input reopens
            // it.
            if (string.IsNullOrEmpty(value.Trim()) || (value.Trim().Length < 11))
            {
                PhoneUtils.ShowToast(Constants.SupportMessageFieldError);
                OnInputMessage();
            }
            else
            {
                messageInput.value = value;
            }
        }
    }

    public void Send()
    {
        // Unregistered users go to the registration popup with the Support wording, and nothing is
        // sent.
        if (session.ShowRegisterPopup)
        {
            session.RegistrationPopupType = RegistrationType.Support;
            PopupManager.Open("RegistrationPopup");
            return;
        }
        if (!CheckFields())
        {
            return;
        }
        // CurrentSubject's text must equal one of the dictionary keys, or the lookup throws.
        var subject = subjects[CurrentSubject.text];
        var email = session.UserData.Profile.UserContact.Email;
        // string.Replace is literal here. It turns the two characters backslash and s into a
        // space, not whitespace in general.
        var message = messageInput.value.Replace("\\s", " ");
        var name = nameInput.value.Replace("\\s", " ");

        PopupManager.OpenSystemPopup();
        ServerHelper.SendSupportRequest(name, email, subject, message,
         delegate
         {
             // On success the system popup is shown while the message box is up, and the box's
             // button closes all popups.
             PopupManager.OpenSystemPopup();
             NativeDialogs.Instance.ShowMessageBox(Constants.SupportSuccessTitle,
                 Constants.SupportSuccessMessage,
                 new[] { Constants.DialogOkayButton }, false,
                                                      OnClickAction);

         },
         delegate
         {
             PopupManager.CloseSystemPopup();
             PhoneUtils.ShowToast(Constants.ServerError);
         });
    }

    private void OnClickAction(string s)
    {
        PopupManager.CloseAllPopups();
    }

    private bool CheckFields()
    {
        bool retval = true;

        // Both checks always run, so each bad field gets a toast and the 'textfields_anketa_bad'
        // background sprite. Here the message needs at least 10 characters, untrimmed.
        if (string.IsNullOrEmpty(messageInput.value) || ((messageInput.value != null) && messageInput.value.Length < 10))
        {
            PhoneUtils.ShowToast(Constants.SupportMessageFieldError);
            UISprite sprite = MessageInputTransform.Find("Background").gameObject.GetComponent<UISprite>();
            sprite.spriteName = "textfields_anketa_bad";
            retval = false;
        }
        if (string.IsNullOrEmpty(nameInput.value))
        {
            PhoneUtils.ShowToast(Constants.SupportNameFieldError);
            UISprite sprite = NameInputTransform.Find("Background").gameObject.GetComponent<UISprite>();
            sprite.spriteName = "textfields_anketa_bad";
            retval = false;
        }
        return retval;
    }
}
