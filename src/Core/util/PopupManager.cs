using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Opens and closes named pop-ups made from the prefab of the same name. Pop-ups go under the
/// "PopupPanel" object when the scene has one (the manager then lives on it), else under the
/// manager's own object. The system pop-up is the blocking progress overlay "SystemPopup".
/// </summary>
public class PopupManager : MonoBehaviour
{
    private const string SystemPopupName = "SystemPopup";

    private static PopupManager instance;

    private readonly Dictionary<string, GameObject> popups = new Dictionary<string, GameObject>();

    /// <summary>
    /// The scene's manager; made on first use, on "PopupPanel" or on a new kept object.
    /// </summary>
    public static PopupManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<PopupManager>();
            }
            if (instance == null)
            {
                var panel = GameObject.Find("PopupPanel");
                if (panel != null)
                {
                    instance = panel.AddComponent<PopupManager>();
                }
                else
                {
                    var holder = new GameObject("PopupManager");
                    DontDestroyOnLoad(holder);
                    instance = holder.AddComponent<PopupManager>();
                }
            }
            return instance;
        }
    }

    public static void Open(string name)
    {
        Instance.OpenPopup(name, false);
    }

    public static void Close(string name)
    {
        Instance.ClosePopup(name);
    }

    public static bool IsPopupOpened(string name)
    {
        return Instance.Find(name) != null;
    }

    public static void OpenSystemPopup()
    {
        Instance.OpenPopup(SystemPopupName, true);
    }

    public static void CloseSystemPopup()
    {
        Instance.ClosePopup(SystemPopupName);
    }

    /// <summary>
    /// Closes every open pop-up, the system one included.
    /// </summary>
    public static void CloseAllPopups()
    {
        var manager = Instance;
        foreach (var name in manager.popups.Keys.ToList())
        {
            manager.ClosePopup(name);
        }
    }

    /// <summary>
    /// Draw order of a pop-up's widgets; the stand-in draws nothing, so it is only logged.
    /// </summary>
    public static void SetDepthForChild(GameObject child, int depth)
    {
        LogUtil.D(Instance, string.Format("Depth {0} for {1}", depth, child != null ? child.name : "null"));
    }

    /// <summary>
    /// An open pop-up is kept and shown again. Without a prefab nothing opens, except the system
    /// pop-up, which is then an empty object.
    /// </summary>
    private void OpenPopup(string name, bool emptyWhenNoPrefab)
    {
        var popup = Find(name);
        if (popup != null)
        {
            popup.SetActive(true);
            return;
        }
        var panel = GameObject.Find("PopupPanel");
        var parent = panel != null ? panel.transform : transform;
        var prefab = Resources.Load<GameObject>(name);
        if (prefab != null)
        {
            popup = Instantiate(prefab, parent);
        }
        else if (emptyWhenNoPrefab)
        {
            popup = new GameObject(name);
            popup.transform.parent = parent;
        }
        else
        {
            LogUtil.E(this, "No popup prefab " + name);
            return;
        }
        popup.name = name;
        popups[name] = popup;
        LogUtil.D(this, "Open " + name);
    }

    private void ClosePopup(string name)
    {
        var popup = Find(name);
        popups.Remove(name);
        if (popup != null)
        {
            Destroy(popup);
            LogUtil.D(this, "Close " + name);
        }
    }

    /// <summary>
    /// The open pop-up of that name; null when none or when it was destroyed elsewhere.
    /// </summary>
    private GameObject Find(string name)
    {
        GameObject popup;
        if (popups.TryGetValue(name, out popup) && popup != null)
        {
            return popup;
        }
        popups.Remove(name);
        return null;
    }
}
