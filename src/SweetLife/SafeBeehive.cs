/*
 * Represents one pickable beehive for SafeController, exposing its index and starting local
 * position. On a win it stores the score and coefficient on its BonusWinAnimation, plays "Win" and
 * reveals its label one second later.
 */
using UnityEngine;

namespace SweetLife
{
    public class SafeBeehive : MonoBehaviour
    {
        [SerializeField]
        private int index;
        private Animator animator;
        public Vector3 Position { get; private set; }
        [SerializeField]
        private UILabel score;
        [SerializeField]
        private BonusWinAnimation scoreAnimation;

        void Start()
        {
            // Captured once, at the first Start, so later moves don't change it; SafeController
            // uses only its x.
            Position = transform.localPosition;
            animator = GetComponent<Animator>();
        }

        void OnEnable()
        {
            score.gameObject.SetActive(false);
        }

        public void ResetScore()
        {
            scoreAnimation.Score = 0;
            scoreAnimation.Coef = 0;
        }

        public int GetIndex()
        {
            return index;
        }

        public void PlayWin(double score, int coef)
        {
            scoreAnimation.Score = score;
            scoreAnimation.Coef = coef;
            animator.Play("Win");
            Invoke("ActivateScore", 1f);
        }

        void Update()
        {
            // The label shows the coefficient, not the score, and is refreshed every frame.
            score.text = scoreAnimation.Coef.ToString();
        }

        private void ActivateScore()
        {
            score.gameObject.SetActive(true);
        }

        public void PlayLose()
        {
            animator.Play("Lose");
        }
    }
}
