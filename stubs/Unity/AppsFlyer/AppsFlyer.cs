// Stand-in for the AppsFlyer plugin: records the key and app id it is given.
using UnityEngine;

public static class AppsFlyer
{
    public static string AppsFlyerKey { get; private set; }

    public static string AppID { get; private set; }

    public static void setAppsFlyerKey(string key)
    {
        AppsFlyerKey = key;
        Debug.Log("[AppsFlyer] key set");
    }

    public static void setAppID(string appID)
    {
        AppID = appID;
        Debug.Log("[AppsFlyer] app id " + appID);
    }
}
