using UnityEngine;

/// <summary>
/// Access to the slot scene's singletons; each is null when the scene has none.
/// </summary>
public static class CommonHelper
{
    const string SlotContainer = "SlotMenuGameContainer";

    public static SlotMenuInfoBar SlotMenuInfoBar
    {
        get { return UnityEngine.Object.FindObjectOfType<SlotMenuInfoBar>(); }
    }

    public static SlotController SlotController
    {
        get
        {
            var container = GameObject.FindGameObjectWithTag(SlotContainer);
            return container != null ? container.GetComponent<SlotController>() : null;
        }
    }
}
