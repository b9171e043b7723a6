/*
 * Newtonsoft.Json models of two game replies; the double reply also offers IsWin, which turns its
 * numeric Win flag into a bool.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Server.Response.Game
{
    public class SpinResponse
    {
        [JsonProperty("scores")]
        public List<double> Scores { get; set; }

        [JsonProperty("card_for_double")]
        public int CardForDouble { get; set; }
    }

    public class FiveCardsDoubleResponse
    {
        /// <summary>1 when the double was won.</summary>
        [JsonProperty("win")]
        public int Win { get; set; }

        /// <summary>Five cards; [0] is the newly drawn card.</summary>
        [JsonProperty("cards")]
        public List<int> Cards { get; set; }

        [JsonIgnore]
        public bool IsWin
        {
            // Only exactly 1 counts as a win; 0, 2 or a missing field (left at 0) all read as a
            // loss.
            get { return Win == 1; }
        }
    }
}
