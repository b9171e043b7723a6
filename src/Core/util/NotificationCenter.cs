using System.Collections.Generic;
using Core.Server;

/// <summary>
/// Local notifications. They are shown by the device, so this keeps their state: whether the
/// settings are registered, the scheduled notifications and whether the welcome pop-up is
/// suppressed.
/// </summary>
public class NotificationCenter
{
    public const string WelcomeNotification = "welcome";

    public static NotificationCenter Instance { get; private set; } = new NotificationCenter();

    public bool IsRegistered { get; private set; }
    public bool IsWPPopupSuppressed { get; private set; }
    public List<string> Scheduled { get; private set; }

    public NotificationCenter()
    {
        Scheduled = new List<string>();
    }

    /// <summary>
    /// Registers for notifications and, when the player allows them, schedules the welcome one.
    /// </summary>
    public void RegisterNotificationSettings()
    {
        IsRegistered = true;
        if (SessionData.Instance.IsShowNotification && !Scheduled.Contains(WelcomeNotification))
        {
            Scheduled.Add(WelcomeNotification);
        }
        LogUtil.D(this, "Notification settings registered, scheduled: " + StringUtil.List2Str(Scheduled, ","));
    }

    public void SuppressWPPopup(bool suppress)
    {
        IsWPPopupSuppressed = suppress;
        LogUtil.D(this, "Welcome pop-up suppressed: " + suppress);
    }

    public void CancelWelcomeNotif()
    {
        Scheduled.Remove(WelcomeNotification);
        LogUtil.D(this, "Welcome notification cancelled");
    }

    public void RemoveAllNotification()
    {
        Scheduled.Clear();
        LogUtil.D(this, "All notifications removed");
    }
}
