using UnityEngine;

namespace SweetLife
{
    /// <summary>
    /// Tree of the double-up scene; Move plays its "Move" animation after a win.
    /// </summary>
    public class DoubleTreeAnimator : MonoBehaviour
    {
        public void Move()
        {
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.Play("Move");
            }
        }
    }
}
