using Core.Server;
using UnityEngine;

/// <summary>
/// Base of the controllers that turn notifications on.
/// </summary>
public class AllowNotificationController : MonoBehaviour
{
    public void AllowNotification()
    {
        SessionData.Instance.IsShowNotification = true;
        NotificationCenter.Instance.RegisterNotificationSettings();
    }
}
