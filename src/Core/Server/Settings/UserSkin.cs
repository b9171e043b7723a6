using Newtonsoft.Json;

namespace Core.Server.Settings
{
    public class UserSkin
    {
        /// <summary>True for the real-money skin, false for the demo one.</summary>
        [JsonProperty("origin")]
        public bool Origin { get; set; }
    }
}
