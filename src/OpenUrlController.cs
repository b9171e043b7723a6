using System;
using Core.Server;
using UnityEngine;

/// <summary>
/// Opens url in the web view; the page's result string goes to callback, and failedCallback runs
/// when the page cannot be opened. A click on the object opens it too.
/// </summary>
public class OpenUrlController : MonoBehaviour
{
    public string url;
    public Action<string> callback;
    public Action failedCallback;

    void OnClick()
    {
        OpenUrl();
    }

    public void OpenUrl()
    {
        LogUtil.D(this, "Open url: " + url);
        SessionData.Instance.IsWebViewOpened = true;
        if (!WebView.Open(url, OnPageResult))
        {
            SessionData.Instance.IsWebViewOpened = false;
            LogUtil.D(this, "Open url failed");
            if (failedCallback != null)
            {
                failedCallback();
            }
        }
    }

    private void OnPageResult(string result)
    {
        SessionData.Instance.IsWebViewOpened = false;
        LogUtil.D(this, "Page result: " + result);
        if (callback != null)
        {
            callback(result);
        }
    }
}
