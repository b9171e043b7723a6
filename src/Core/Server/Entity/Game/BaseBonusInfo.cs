using System.Collections.Generic;

namespace Core.Server.Entity.Game
{
    /// <summary>
    /// Settings of a bonus pop-up; BonusInfo fills them from the server's JSON.
    /// </summary>
    public class BaseBonusInfo
    {
        public string Name { get; set; }
        /// <summary>Seconds between two showings of the pop-up.</summary>
        public long Interval { get; set; }
        public string Title { get; set; }
        public int Sum { get; set; }
        /// <summary>"cc", "qiwi" or "mk".</summary>
        public string PayType { get; set; }
        public List<string> Messages { get; set; }
        public List<string> ImageUrls { get; set; }
        public Dictionary<string, int> Sums { get; set; }
        public BonusLocalizationInfo LocalizationInfo { get; set; }
    }
}
