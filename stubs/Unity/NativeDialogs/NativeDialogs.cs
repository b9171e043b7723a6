// Stand-in for the native dialogs plugin: keeps the open dialog, prints it, and lets the host press a button.
using System;
using UnityEngine;

public class NativeDialogs
{
    public class Dialog
    {
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        /// <summary>The prompt's initial text (null for a message box).</summary>
        public string Text { get; internal set; }
        public string[] Buttons { get; internal set; }
        public bool IsPrompt { get; internal set; }
        public bool IsSecure { get; internal set; }
        internal Action<string> OnButton;
        internal Action<string, string> OnPrompt;
    }

    public static NativeDialogs Instance { get; } = new NativeDialogs();

    /// <summary>The open dialog, or null.</summary>
    public Dialog Current { get; private set; }

    /// <summary>onButton gets the title of the pressed button.</summary>
    public void ShowMessageBox(string title, string message, string[] buttons, bool cancelable, Action<string> onButton)
    {
        Open(new Dialog { Title = title, Message = message, Buttons = buttons, OnButton = onButton }, "message box");
    }

    /// <summary>onButton gets (entered text, button title).</summary>
    public void ShowPromptMessageBox(string title, string message, string text, string[] buttons, bool cancelable,
        Action<string, string> onButton, string placeholder = null, bool numeric = false)
    {
        Open(new Dialog { Title = title, Message = message, Text = text, Buttons = buttons, IsPrompt = true, OnPrompt = onButton },
            "prompt" + (placeholder != null ? " placeholder '" + placeholder + "'" : "") + (numeric ? " numeric" : ""));
    }

    public void ShowSecurePromptMessageBox(string title, string message, string text, string[] buttons, bool cancelable,
        Action<string, string> onButton)
    {
        Open(new Dialog { Title = title, Message = message, Text = text, Buttons = buttons, IsPrompt = true, IsSecure = true, OnPrompt = onButton },
            "secure prompt");
    }

    /// <summary>
    /// Host side: closes the dialog and calls its callback with the button (must be one of Buttons);
    /// a prompt also gets text, which defaults to its initial text.
    /// </summary>
    public void Press(string button, string text = null)
    {
        Dialog dialog = Current;
        if (dialog == null)
        {
            throw new InvalidOperationException("NativeDialogs: no dialog is open");
        }
        if (dialog.Buttons == null || Array.IndexOf(dialog.Buttons, button) < 0)
        {
            throw new ArgumentException("NativeDialogs: the dialog has no button '" + button + "'");
        }
        Current = null;
        Debug.Log("[NativeDialogs] pressed '" + button + "'");
        if (dialog.IsPrompt)
        {
            if (dialog.OnPrompt != null)
            {
                dialog.OnPrompt(text ?? dialog.Text, button);
            }
        }
        else if (dialog.OnButton != null)
        {
            dialog.OnButton(button);
        }
    }

    private void Open(Dialog dialog, string kind)
    {
        Current = dialog;
        Debug.Log("[NativeDialogs] " + kind + ": title '" + dialog.Title + "', message '" + dialog.Message + "'"
            + (dialog.IsPrompt && !dialog.IsSecure ? ", text '" + dialog.Text + "'" : "")
            + ", buttons [" + string.Join(", ", dialog.Buttons ?? new string[0]) + "]");
    }
}
