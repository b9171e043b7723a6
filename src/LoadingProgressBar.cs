/*
 * Keeps a progress bar and a percent label in step: every assignment to SceneLoadProgress updates
 * both, and Start applies StartProgressPosition.
 */
using UnityEngine;
using UnitySlot;

public class LoadingProgressBar : MonoBehaviour {

    public UIProgressBar ProgressBar;
    public UILabel ProgressLabel;
    public float StartProgressPosition = 0f;
    private float _sceneLoadProgress = 0f;

    public float SceneLoadProgress
    {
        get { return _sceneLoadProgress; }
        set
        {
            _sceneLoadProgress = value;
            ProgressBar.value = _sceneLoadProgress;
            ProgressLabel.text = FormatPercent(_sceneLoadProgress);
        }
    }

    void Start()
    {
        SceneLoadProgress = StartProgressPosition;
    }

    private string FormatPercent(float percent)
    {
        // Only the label is capped, while the bar receives the raw value, so 1.02 shows "100%".
        if (percent >= 1f)
        {
            percent = 1f;
        }
        // Rounds to the nearest whole percent, so 0.256 becomes "26%".
        return string.Format("{0}%", Mathf.RoundToInt(percent * 100f));
    }
}
