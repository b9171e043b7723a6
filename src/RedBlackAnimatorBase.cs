using UnityEngine;

/// <summary>
/// Contract of a double-up scene animator: show the red or black choice, reset the scene.
/// </summary>
public abstract class RedBlackAnimatorBase : MonoBehaviour
{
    public abstract Sprite RedThrow();

    public abstract Sprite BlackThrow();

    public abstract void ResetState();
}
