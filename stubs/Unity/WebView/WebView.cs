// Stand-in for the in-app web view: keeps the open page until the host finishes it with a result.
using System;
using UnityEngine;

public static class WebView
{
    private static Action<string> onResult;

    public static bool IsOpen { get; private set; }

    /// <summary>The last page opened (kept after Finish).</summary>
    public static string Url { get; private set; }

    /// <summary>False, and nothing opens, when the url is empty or the device has no network.</summary>
    public static bool Open(string url, Action<string> onResult)
    {
        if (string.IsNullOrEmpty(url) || !AndroidDevice.NetworkAvailable)
        {
            Debug.Log("[WebView] cannot open " + url);
            return false;
        }
        Url = url;
        IsOpen = true;
        WebView.onResult = onResult;
        Debug.Log("[WebView] open " + url);
        return true;
    }

    /// <summary>Host side: the page closes with this result.</summary>
    public static void Finish(string result)
    {
        if (!IsOpen)
        {
            throw new InvalidOperationException("WebView: no page is open");
        }
        Action<string> callback = onResult;
        IsOpen = false;
        onResult = null;
        Debug.Log("[WebView] finished " + Url + " with " + result);
        if (callback != null)
        {
            callback(result);
        }
    }
}
