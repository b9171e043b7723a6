using Newtonsoft.Json;

namespace Core.Server.Response.Сashier
{
    public class CashierPayResponse
    {
        /// <summary>Payment page to open; empty when a saved card was charged.</summary>
        [JsonProperty("link")]
        public string Link { get; set; }
    }

    public class DepositRange
    {
        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("min")]
        public double Min { get; set; }

        [JsonProperty("max")]
        public double Max { get; set; }
    }

    public class CashierSettingData
    {
        /// <summary>Path of the payment request for this payment type.</summary>
        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("deposit_range")]
        public DepositRange DepositRange { get; set; }
    }
}
