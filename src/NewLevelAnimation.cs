/*
 * Plays a level-up effect in two stages: a stripe grows horizontally from zero width with iTween,
 * then a one-shot sprite animation plays. Callers start it with StartChangeLevelAnimation and poll
 * IsNewLevelAnimateEnd. That check turns true once the stripe has finished and Update sees that
 * the sprite animation is no longer playing.
 */
using UnitySlot;
using UnityEngine;

public class NewLevelAnimation : MonoBehaviour
{
    public UI2DSpriteAnimation blickAnimation;
    public float speed;
    private bool isAnimatedStripeEnded = false;
    private bool isAnimatedBlickEnded = false;

    void Update()
    {
        // Recomputed every frame. It may read true before ShowBlick runs, but the stripe flag
        // keeps the combined result false until then.
        if (blickAnimation != null && blickAnimation.isPlaying)
        {
            isAnimatedBlickEnded = false;
        }
        else
        {
            isAnimatedBlickEnded = true;
        }
    }

    private void SetStartScale()
    {
        transform.localScale = new Vector3(0f, 1f, 1f);
    }

    private void SetStartState()
    {
        ClearAnimationState();
        SetStartScale();
        gameObject.SetActive(true);
        if (blickAnimation != null)
        {
            blickAnimation.transform.gameObject.SetActive(false);
        }
    }

    public void StartChangeLevelAnimation()
    {
        LogUtil.D(this, "StartChangeLevelAnimation");
        SetStartState();
        // iTween calls ShowBlick by name on this object when scaling ends, so that method name
        // must stay in sync with this string.
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one,
            "time", speed,
            "oncomplete", "ShowBlick"
            ));
    }

    private void ShowBlick()
    {
        isAnimatedStripeEnded = true;
        if (blickAnimation != null)
        {
            isAnimatedBlickEnded = false;
            blickAnimation.transform.gameObject.SetActive(true);
            blickAnimation.enabled = true;
            blickAnimation.loop = false;
            blickAnimation.ResetToBeginning();
            blickAnimation.Play();
        }
        else
        {
            isAnimatedBlickEnded = true;
        }
        // The stripe collapses back to zero width as soon as the blick starts.
        SetStartScale();
    }

    public bool IsNewLevelAnimateEnd()
    {
        return isAnimatedStripeEnded && isAnimatedBlickEnded;
    }

    public void ClearAnimationState()
    {
        isAnimatedStripeEnded = false;
        isAnimatedBlickEnded = false;
    }
}
