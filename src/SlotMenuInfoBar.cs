using UnityEngine;

/// <summary>
/// Info bar of the slot scene; Win is the win shown for the round.
/// </summary>
public class SlotMenuInfoBar : MonoBehaviour
{
    public double Win { get; set; }
}
