using UnitySlot;

public enum SlotGameState
{
    Idle,
    Spin,
    Risk,
    Bonus
}

/// <summary>
/// Controller of the slot scene, on the object tagged SlotMenuGameContainer.
/// </summary>
public class SlotController : BaseController
{
    public SlotGameState slotState = SlotGameState.Idle;

    public void RiskGameEnded()
    {
        EndGame("Risk game ended");
    }

    public void BonusGameEnded()
    {
        EndGame("Bonus game ended");
    }

    private void EndGame(string message)
    {
        slotState = SlotGameState.Idle;
        GameState.CurrentGame.IsDone = true;
        LogUtil.D(this, message);
    }
}
