using Core.Server;
using UnityEngine;

/// <summary>
/// Plays named sounds (e.g. "risk:win") through the scene's SoundPlayer while sound is on.
/// </summary>
public class SoundManager
{
    public static SoundManager Instance { get; private set; } = new SoundManager();

    /// <summary>
    /// Key of the last sound asked for while sound was on.
    /// </summary>
    public string LastPlayed { get; private set; }

    public void Play(string key)
    {
        if (!SessionData.Instance.IsPlaySound)
        {
            LogUtil.D(this, "Sound off, not playing " + key);
            return;
        }
        LastPlayed = key;
        var player = Object.FindObjectOfType<SoundPlayer>();
        if (player != null && player.Exists(key))
        {
            player.Play(key);
        }
        else
        {
            LogUtil.D(this, "No clip for " + key);
        }
    }
}
