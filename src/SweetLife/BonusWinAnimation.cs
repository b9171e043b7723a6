using UnityEngine;

namespace SweetLife
{
    /// <summary>
    /// Win of one picked hive. On the final score animation (PlayWinAnimationMessage, broadcast by
    /// SafeController) the score is shown and added to the info-bar win.
    /// </summary>
    public class BonusWinAnimation : MonoBehaviour
    {
        public UILabel ScoreLabel;

        public double Score { get; set; }
        public int Coef { get; set; }

        private void PlayWinAnimationMessage()
        {
            if (Score == 0)
            {
                return;
            }
            if (ScoreLabel != null)
            {
                ScoreLabel.text = Score.ToString();
                ScoreLabel.gameObject.SetActive(true);
            }
            var infoBar = CommonHelper.SlotMenuInfoBar;
            if (infoBar != null)
            {
                infoBar.Win += Score;
            }
            LogUtil.D(this, string.Format("Bonus win {0} (x{1})", Score, Coef));
        }
    }
}
