/*
 * Turns on notifications through the inherited AllowNotification, then requests bonuses from the
 * server without a completion callback.
 */
using UnityEngine;
using Core;
using Core.Server;
using Core.Server.Request;
using Core.Server.Response;
public class TurnOnNotificationsController : AllowNotificationController
{
    public TurnOnNotificationsController() {}

    public void TurnOnNotifications()
    {
        AllowNotification();
        ServerHelper.GetBonuses(null);
    }
}
