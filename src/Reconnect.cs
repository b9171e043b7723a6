/*
 * Restarts the current scene's controller after a lost connection. TryReconnect picks the
 * controller by active scene name; for slot scenes it first marks the game done and errored and
 * ends any risk or bonus round. With a controller it marks the session logged out and hides its
 * popup behind the system popup for 3.5 seconds. It then checks the network and pings the server.
 * On success it clears the game error, calls Init and closes all popups; on failure it restores
 * the popup for another try. Without a controller it just closes all popups.
 */
using System.Collections;
using Core.Server;
using UnitySlot;
using UnityEngine.SceneManagement;
using UnityEngine;
public class Reconnect : BaseController
{
    const string SlotContainer = "SlotMenuGameContainer";

    public GameObject PopupContainer;

    /// <summary>
    /// Set by RetryConnect and read later inside the ping callback to call Init.
    /// </summary>
    private BaseController controller;

    public void TryReconnect()
    {
		RetryConnect();
    }

    IEnumerator ShowProgressAndTryConnect()
    {
        LogUtil.D("Start fake progress...");
        PopupContainer.SetActive(false);
        PopupManager.OpenSystemPopup();

        // The system popup stays up at least this long before the network check starts.
        yield return new WaitForSeconds(3.5f);

        ReconnectScene();
		yield return 0;
	}

    void HideFakeProgress()
    {
        PopupManager.CloseSystemPopup();
        PopupContainer.SetActive(true);

        LogUtil.D("Start fake progress...ok");
    }

    void RetryConnect()
    {
        LogUtil.D("Application.loadedLevelName: " + SceneManager.GetActiveScene().name);
        
        controller = GetController();

        if (controller != null)
        {
            SessionData.Instance.IsLoggedIn = false;            
            StartCoroutine(ShowProgressAndTryConnect()); 
        }
        else
        {
            LogUtil.D("Controller for loading after reconnection - not found");
            PopupManager.CloseAllPopups();
        }
    }

    /// <summary>
    /// Returns null for any scene name not listed, which makes RetryConnect close all popups
    /// instead of reconnecting.
    /// </summary>
    BaseController GetController()
    {
        BaseController controller = null;
        switch (SceneManager.GetActiveScene().name)
        {
            case "SplashScreen":
                LogUtil.D("Reconnect SplashScreen");
                controller = GameObject.Find("UI Root (2D)").GetComponent<PrepareApplication>();
                break;
            case "GamehallDemo":
                LogUtil.D("Reconnect demo gamehall");
                controller = GameObject.Find("UI Root (2D)").GetComponent<GameHallControllerDemo>();
                break;
            case "Gamehall":
                LogUtil.D("Reconnect real gamehall");
                controller = GameObject.Find("UI Root (2D)").GetComponent<GameHallController>();
                break;
            case "Slotmenu":
            case "SlotmenuDemo":
                LogUtil.D("Reconnect Slotmenu");
                // Slot scenes are found by tag rather than the UI root, and their game state is
                // reset here, before RetryConnect checks the result.
                controller = GameObject.FindGameObjectWithTag(SlotContainer).GetComponent<SlotController>();
                SetGameState(controller as SlotController);
                break;
        }

        return controller;
    }

    /// <summary>
    /// Flags the current game as finished with an error, ends a risk round if one is active, and
    /// ends the bonus game. When no request was sent, it asks children to restore the free-spin
    /// value. ReconnectScene clears IsError again on success.
    /// </summary>
    void SetGameState(SlotController controller)
    {
        GameState.CurrentGame.IsDone = true;
        GameState.CurrentGame.IsError = true;

        if (controller != null)
        {
            if (controller.slotState == SlotGameState.Risk)
            {
                controller.RiskGameEnded();
            }
            controller.BonusGameEnded();

            if (!SessionData.Instance.IsRequestSended)
            {
                controller.BroadcastMessage("ReturnFreeSpinValueBeforeDisconnect", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    void ReconnectScene()
    {
        LogUtil.D("ReconnectScene Start");

        // Without network the ping is skipped and the popup restored; with network the outcome
        // arrives later in the ping callback.
        if (PhoneUtils.IsNetworkAvailable())
        {
            ServerHelper.PingServer((available) =>
            {
                if (available)
                {
                    LogUtil.D("Server is available, let's start the fame - fuck YEAH");
                    GameState.CurrentGame.IsError = false;
                    LogUtil.D(this, "Restore game session");
                    if (controller != null)
                    {
                        LogUtil.D(this, "Restore current scene controller");
                        controller.Init();
                    }
                    PopupManager.CloseAllPopups();
                }
                else
                {
                    LogUtil.D("Server banned or something unbelievable going on");
                    HideFakeProgress();
                }
            });
        }
        else
        {
            LogUtil.D("Network unavailable");
            HideFakeProgress();
        }
    }
}
