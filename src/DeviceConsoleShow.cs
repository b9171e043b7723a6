/*
 * Keeps the console object only in debug builds, where it is activated, set not visible, and kept
 * across scene loads.
 */
using UnityEngine;

public class DeviceConsoleShow : MonoBehaviour
{
    public GameObject consoleObject;
    public DeviceConsole console;

    void Awake()
    {
        if (Debug.isDebugBuild)
        {
            consoleObject.SetActive(true);
            console.SetVisible(false);
            DontDestroyOnLoad(consoleObject);
        }
        else
        {
            // Non-debug builds destroy the console object instead.
            NGUITools.Destroy(consoleObject);
        }
    }
}
