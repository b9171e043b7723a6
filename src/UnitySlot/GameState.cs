namespace UnitySlot
{
    /// <summary>
    /// State of the running slot round and of its bonus game. Both objects always exist.
    /// </summary>
    public static class GameState
    {
        private static GameInfo currentGame = new GameInfo();
        private static BonusGameInfo bonusGame = new BonusGameInfo();

        public static GameInfo CurrentGame
        {
            get { return currentGame; }
            set { currentGame = value ?? new GameInfo(); }
        }

        public static BonusGameInfo BonusGame
        {
            get { return bonusGame; }
            set { bonusGame = value ?? new BonusGameInfo(); }
        }
    }

    public class GameInfo
    {
        public double TotalWinScore { get; set; }
        public double Bet { get; set; }
        public bool IsDone { get; set; }
        public bool IsError { get; set; }
        public bool IsDoubleWin { get; set; }
    }

    /// <summary>
    /// Result of the last bonus pick: a nonzero Score is a win.
    /// </summary>
    public class BonusGameInfo
    {
        public double Score { get; set; }
        public int Coef { get; set; }
        public bool StartDoorGame { get; set; }
        public int Lives { get; set; }
    }
}
