/*
 * Runs a pick-a-beehive bonus round. Enabling resets the animators, records the info bar's current
 * win, clears earlier picks and starts a random idle loop. A touch on a new hive blocks input,
 * moves the crawling bear under it and asks the server for the result. The success callback
 * schedules win or lose effects and then reopens picking, loads the door scene or ends the bonus.
 * A server error cancels everything and ends the bonus at once.
 */
using System.Collections.Generic;
using Core.Server;
using UnityEngine;
using UnitySlot;

namespace SweetLife
{
    public class SafeController : MonoBehaviour
    {
        [SerializeField]
        private Animator bearPeeps;
        private GameObject bearPeepsGameObject;
        [SerializeField]
        private Animator bearCrawls;
        private Transform bearCrawlsTransform;
        private GameObject bearCrawlsGameObject;
        [SerializeField]
        private Animator[] hives;
        [SerializeField]
        private GameObject DoorRoot;
        [SerializeField]
        private GameObject SafeRoot;
        [SerializeField]
        private SpriteRenderer shadow;
        [SerializeField]
        private Sprite[] shadowSprites;

        /// <summary>
        /// ProcessIdle plays one of these at random every 2 s while the player has yet to pick.
        /// </summary>
        private string[] bearIdleStates = { "CloseEye", "CloseEyes", "Indicate", "Scratch" };
        private List<SafeBeehive> beehives;
        /// <summary>
        /// True from a touch until PrepareNextChoice, so only one request is in flight at a time.
        /// </summary>
        private bool blockedUI = false;
        /// <summary>
        /// The info bar win at enable time, restored after each server response.
        /// </summary>
        private double startScore;
        void Awake()
        {
            bearCrawlsTransform = bearCrawls.transform;
            bearCrawlsGameObject = bearCrawls.gameObject;
            bearPeepsGameObject = bearPeeps.gameObject;
        }

        void OnEnable()
        {
            ResetState();
            if (CommonHelper.SlotMenuInfoBar != null)
            {
                startScore = CommonHelper.SlotMenuInfoBar.Win;
            }
            // Clears the scores of hives picked in the previous run; the list is null on the first
            // enable.
            if (beehives != null)
            {
                foreach (var item in beehives)
                {
                    item.ResetScore();
                }
            }
            beehives = new List<SafeBeehive>();
            PrepareNextChoice();
        }

        void ResetState()
        {
            bearCrawls.SetTrigger("Reset");
            bearPeeps.SetTrigger("Reset");
            for (int i = 0; i < hives.Length; i++)
            {
                hives[i].SetTrigger("Reset");
            }
        }

        private void ProcessIdle()
        {
            // Integer Random.Range excludes the maximum, so the index runs from 0 to 3.
            var index = Random.Range(0, bearIdleStates.Length);
            bearPeeps.Play(bearIdleStates[index]);
        }

        public void OnTouch(SafeBeehive beehive)
        {
            // Touches on busy or already-picked hives are ignored, so each hive can be picked once
            // per run.
            if (blockedUI || beehives.Contains(beehive))
            {
                return;
            }
            CancelInvoke("ProcessIdle");
            beehives.Add(beehive);
            blockedUI = true;
            bearPeeps.Play("Hiding");
            // The short delay lets "Hiding" start before the two bears swap.
            Invoke("MoveBearAndRequest", 0.2f);
        }

        private void PrepareNextChoice()
        {
            bearPeepsGameObject.SetActive(true);
            bearCrawlsGameObject.SetActive(false);
            shadow.sprite = null;
            blockedUI = false;
            InvokeRepeating("ProcessIdle", 0f, 2f);
        }

        private void MoveBearAndRequest()
        {
            bearCrawlsGameObject.SetActive(true);
            bearPeepsGameObject.SetActive(false);
            // The last added hive is the current pick, and the win and lose animation methods rely
            // on the same rule.
            SetBearInPositions(beehives[beehives.Count - 1]);
            Request();
        }

        public void SetBearInPositions(SafeBeehive beehive)
        {
            // shadowSprites is indexed by the hive's index, so every index needs a matching
            // sprite.
            shadow.sprite = shadowSprites[beehive.GetIndex()];
            var pos = bearCrawlsTransform.localPosition;
            // Only x follows the hive; the bear keeps its own y and z.
            pos.x = beehive.Position.x;
            bearCrawlsTransform.localPosition = pos;
        }

        private void PlayBeehiveWinAnimation()
        {
            beehives[beehives.Count - 1].PlayWin(GameState.BonusGame.Score, GameState.BonusGame.Coef);
        }

        private void PlayBeehiveLoseAnimation()
        {
            beehives[beehives.Count - 1].PlayLose();
        }

        private void LoadDoor()
        {
            DoorRoot.SetActive(true);
            SafeRoot.SetActive(false);
        }

        private void EndGame()
        {
            CommonHelper.SlotController.BonusGameEnded();
        }

        private void Request()
        {
            System.Action onSuccess =() =>
            {
                Invoke("PlayHitSound", 0.2f);
                // A nonzero score means the pick won. A door game allows no further pick: idle is
                // cancelled and the door scene loads at 8 s.
                if (GameState.BonusGame.Score != 0)
                {
                    bearCrawls.Play("Win");
                    Invoke("PlayBeehiveWinAnimation", 0.5f);
                    Invoke("PlayWinSound", 1.5f);
                    if (GameState.BonusGame.StartDoorGame)
                    {
                        CancelInvoke("ProcessIdle");
                        Invoke("StartScoreAnimation", 2f);
                        Invoke("LoadDoor", 8f);
                    }
                    else
                    {
                        Invoke("PrepareNextChoice", 2.3f);
                    }
                }
                else
                {
                    bearCrawls.Play("Lose");
                    Invoke("PlayLoseSound", 0.5f);
                    Invoke("PlayBeehiveLoseAnimation", 0.5f);
                    // With no lives left, the round ends: the score animation starts at 2 s and
                    // EndGame runs at 7 s.
                    if (GameState.BonusGame.Lives == 0)
                    {
                        CancelInvoke("ProcessIdle");
                        Invoke("StartScoreAnimation", 2f);
                        Invoke("EndGame", 7f);
                    }
                    else
                    {
                        Invoke("PrepareNextChoice", 2.3f);
                    }
                }
                // Runs immediately after scheduling, for wins and losses alike, not after the
                // scheduled effects.
                CommonHelper.SlotMenuInfoBar.Win = startScore;

            };
            System.Action onInternalError = () =>
            {
                // Cancels every pending Invoke, the idle loop included, before ending the bonus.
                CancelInvoke();
                EndGame();
            };
            ServerHelper.SafeBonusGame(onSuccess, onInternalError, "safe");
        }

        private void StartScoreAnimation()
        {
            // Sent to this object and all its children; a missing receiver is not an error.
            BroadcastMessage("PlayWinAnimationMessage", SendMessageOptions.DontRequireReceiver);
        }

        private void PlayHitSound()
        {
            SoundManager.Instance.Play("bonus:hit");
        }

        private void PlayWinSound()
        {
            SoundManager.Instance.Play("bonus:win");
        }

        private void PlayLoseSound()
        {
            SoundManager.Instance.Play("bonus:buzz");
        }
    }
}
