/*
 * Each frame, shows the Background object while the session balance equals zero and hides it
 * otherwise, so the display follows every balance change without any event wiring.
 */
using Core.Server;
using UnityEngine;

public class BankruptCoin : MonoBehaviour
{
    public GameObject Background;
    private bool IsShowBlink = false;

    void Update()
    {
        if (SessionData.Instance.Balance.Equals(0))
        {
            Background.SetActive(true);
            if (!IsShowBlink)
            {
                IsShowBlink = true;
            }
        }
        else
        {
            Background.SetActive(false);
            if (IsShowBlink)
            {
                IsShowBlink = false;
            }
        }
    }
}
