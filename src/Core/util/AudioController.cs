using UnityEngine;

/// <summary>
/// One named sound clip of a SoundPlayer.
/// </summary>
public class AudioController : MonoBehaviour
{
    public string ClipName;
    public AudioClip audioClip;
    /// <summary>
    /// Kind of sound, e.g. "sound" or "music".
    /// </summary>
    public string soundType;
    /// <summary>
    /// Name of the game event that starts the sound.
    /// </summary>
    public string trigger;
    public bool isLoop;

    public bool IsPlaying { get; private set; }

    public void Play()
    {
        IsPlaying = true;
        LogUtil.D(this, "Play " + ClipName + (isLoop ? " (loop)" : string.Empty));
    }

    public void Stop()
    {
        IsPlaying = false;
        LogUtil.D(this, "Stop " + ClipName);
    }
}
