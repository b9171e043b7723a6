using UnityEngine;

namespace SweetLife
{
    /// <summary>
    /// Info box of the double-up scene; ResetState sends its animator back to the start.
    /// </summary>
    public class InfoBoxDouble : MonoBehaviour
    {
        public void ResetState()
        {
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("Reset");
            }
        }
    }
}
