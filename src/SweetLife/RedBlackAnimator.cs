/*
 * Animates the outcome of a red or black pick whose result is read from
 * GameState.CurrentGame.IsDoubleWin. A throw picks which side the bear touches, then SetResult
 * schedules sounds and animations with timed Invoke calls. On a win the tree moves; on a loss a
 * beehive reacts, the bear falls and leaves drop. DoubleNextStepMessage starts the arrows blinking
 * for the next pick and OnMadeChoice stops them. Enabling resets the scene, and disabling cancels
 * anything still scheduled.
 */
using System.Collections;
using UnitySlot;
using UnityEngine;

namespace SweetLife
{
    public class RedBlackAnimator : RedBlackAnimatorBase
    {
        [SerializeField]
        private GameObject arrows;
        [SerializeField]
        private DoubleTreeAnimator tree;
        [SerializeField]
        private Animator bear;
        [SerializeField]
        private Animator leftBeehave;
        [SerializeField]
        private Animator rightBeehave;
        [SerializeField]
        private Animator Leaves;
        private GameObject leavesObject;
        [SerializeField]
        private InfoBoxDouble infoBoxDouble;
        private Transform bearTransform;
        /// <summary>
        /// Side of the last touch; it also picks which beehive plays the loss animation.
        /// </summary>
        private bool left = false;
        private bool enabledSelf = false;

        private bool isWin
        {
            get { return GameState.CurrentGame.IsDoubleWin; }
        }

        void Awake()
        {
            bearTransform = bear.transform;
            leavesObject = Leaves.gameObject;
        }

        private void SwitchArrowsState()
        {
            arrows.SetActive(!arrows.activeSelf);
        }

        void OnEnable()
        {
            enabledSelf = true;
            var bearPos = bearTransform.position;
            // Undoes Fall, which moves the bear down to y -3.
            bearPos.y = 0;
            bearTransform.position = bearPos;
            arrows.SetActive(true);
            Leaves.gameObject.SetActive(false);
            ResetState();
        }

        void OnDisable()
        {
            enabledSelf = false;
            // Cancels every pending Invoke on this behaviour, so no scheduled sound or animation
            // fires while disabled.
            CancelInvoke();
        }

        private void SetResult(bool win)
        {
            // True plays "LeftTouch" and false plays "RightTouch".
            var pos = left ? "Left" : "Right";
            bear.Play(pos + "Touch");
            Invoke("PlayHitSound", 0.2f);
            if (win)
            {
                Invoke("PlayWinSound", 1f);
                bear.SetBool("Win", true);
                Invoke("TreeMove", 2.5f);
            }
            else
            {
                bear.SetBool("Lose", true);
                Invoke("PlayLoseSound", 0.7f);
                Invoke("StartLoseBeehaveAnimations", 0.5f);
                Invoke("BearFall", 2.5f);
                Invoke("LeavesAnimation", 2.7f);

            }
        }

        public override Sprite RedThrow()
        {
            // Red touches left on a win and right on a loss. BlackThrow mirrors this, so a winning
            // black throw touches right. Both pass the same result and return no sprite.
            left = isWin;
            SetResult(isWin);
            return null;
        }

        public override Sprite BlackThrow()
        {
            left = !isWin;
            SetResult(isWin);
            return null;
        }

        private void TreeMove()
        {
            tree.Move();
        }

        private void StartLoseBeehaveAnimations()
        {
            var anim = left ? leftBeehave : rightBeehave;
            anim.Play("Lose");
        }

        private void LeavesAnimation()
        {
            leavesObject.SetActive(true);
            Leaves.Play("Leaves");
        }

        private void DoubleNextStepMessage()
        {
            bear.SetBool("Win", false);
            bear.SetBool("Lose", false);
            leavesObject.SetActive(false);
            var time = 1f;
            // Waits 3 s before blinking while this object is enabled, and 1 s otherwise.
            if (enabledSelf)
            {
                time = 3;
                bear.SetBool("Win", false);
            }
            // The arrows toggle once per second until OnMadeChoice cancels the repeat.
            InvokeRepeating("SwitchArrowsState", time, 1);
        }

        public override void ResetState()
        {
            bear.Play("Static");
            leftBeehave.SetTrigger("Reset");
            rightBeehave.SetTrigger("Reset");
        }

        private void BearFall()
        {
            StartCoroutine(Fall());
        }

        private IEnumerator Fall()
        {
            // Drops 3 units per second, scaled by frame time, so from y 0 it reaches -3 in about
            // one second.
            while (bearTransform.position.y > -3)
            {
                yield return new WaitForEndOfFrame();
                var pos = bearTransform.position;
                pos.y -= 3 * Time.deltaTime;
                bearTransform.position = pos;
            }
        }

        public void OnMadeChoice()
        {
            CancelInvoke("SwitchArrowsState");
            arrows.SetActive(false);
            infoBoxDouble.ResetState();
        }

        private void PlayHitSound()
        {
            SoundManager.Instance.Play("risk:hit");
        }

        private void PlayLoseSound()
        {
            SoundManager.Instance.Play("risk:buzz");
        }
        private void PlayWinSound()
        {
            SoundManager.Instance.Play("risk:win");
        }

        private void PlayNextSound()
        {
            SoundManager.Instance.Play("risk:next");
        }
    }
}
