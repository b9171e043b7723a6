/*
 * Makes one button toggle sound and music together, storing both flags in SessionData. Start
 * caches the button's original sprites, then each click flips both flags and swaps the normal and
 * hover sprites to match. A mixed state, with one flag on and one off, counts as enabled.
 */
using Core.Server;
using UnityEngine;

public class DisableButton : MonoBehaviour
{

    private UIButton soundBtn;
    private Sprite normalState;
    private Sprite disableState;

    void Start()
    {
        var sessionData = SessionData.Instance;
        soundBtn = gameObject.GetComponent<UIButton>();
        // Cached before any change, because SetButtonSprite later overwrites normalSprite2D and
        // the original normal sprite would otherwise be lost.
        normalState = soundBtn.normalSprite2D;
        disableState = soundBtn.disabledSprite2D;
        SetSoundState(sessionData.IsPlaySound);
        SetMusicState(sessionData.IsPlayMusic);
        SetButtonSprite();
    }

    void OnClick()
    {
        // With sound on and music off, this branch turns both off, and the next click turns both
        // on.
        if (isSoundEnabled())
        {
            SetSoundState(false);
            SetMusicState(false);
        }
        else
        {
            SetSoundState(true);
            SetMusicState(true);
        }
        SetButtonSprite();
    }

    private void SetButtonSprite()
    {
        if (!isSoundEnabled())
        {
            soundBtn.hoverSprite2D = disableState;
            soundBtn.normalSprite2D = disableState;
        }
        else
        {
            soundBtn.hoverSprite2D = normalState;
            soundBtn.normalSprite2D = normalState;
        }
    }

    private bool isSoundEnabled()
    {
        var sessionData = SessionData.Instance;
        if (!sessionData.IsPlayMusic && !sessionData.IsPlaySound) return false;
        return true;
    }

    private void SetSoundState(bool state)
    {
        SessionData.Instance.IsPlaySound = state;
    }

    private void SetMusicState(bool state)
    {
        SessionData.Instance.IsPlayMusic = state;
    }

    private void ChangeSoundStateMessage()
    {
        // Writes the flag back unchanged, so the visible effect is only the sprite refresh.
        SetSoundState(SessionData.Instance.IsPlaySound);
        SetButtonSprite();
    }

    private void ChangeMusicStateMessage()
    {
        SetMusicState(SessionData.Instance.IsPlayMusic);
        SetButtonSprite();
    }
}
