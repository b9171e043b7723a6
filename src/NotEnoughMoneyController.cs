/*
 * Continue button handler: if the slot menu container exists, it asks its receivers to spin again
 * and closes the NotEnoughMoney popup; otherwise it does nothing.
 */
using Core.Server;
using Core.Server.Entity;
using UI.Cashbox;
using UnityEngine;

public class NotEnoughMoneyController : MonoBehaviour
{
    public void ContinueSpin()
    {
        var slotMenu = GameObject.FindGameObjectWithTag("SlotMenuGameContainer");
        if (slotMenu != null)
        {
            slotMenu.BroadcastMessage("SpinMessage", SendMessageOptions.RequireReceiver);
            PopupManager.Close("NotEnoughMoney");
        }
    }
}
