// Stand-in for the on-device log console: only whether it is shown.
using UnityEngine;

public class DeviceConsole : MonoBehaviour
{
    public bool Visible { get; private set; }

    public void SetVisible(bool visible)
    {
        Visible = visible;
    }
}
