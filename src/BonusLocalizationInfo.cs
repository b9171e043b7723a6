/*
 * Holds the localization block of a bonus popup, bound by Newtonsoft.Json from snake_case keys
 * such as main_text and sum_rub. BonusInfo deserializes it from its localization_info object.
 * Properties stay null when their keys are absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class BonusLocalizationInfo
{
    [JsonProperty(PropertyName = "header")]
    public List<string> Header { get; set; }

    [JsonProperty(PropertyName = "main_text")]
    public List<string> MainText { get; set; }

    [JsonProperty(PropertyName = "additional_text")]
    public List<string> AdditionalText { get; set; }

    [JsonProperty(PropertyName = "bonus_values")]
    public Dictionary<string, int> Values { get; set; }

    [JsonProperty(PropertyName = "sum_rub")]
    public Dictionary<string, int> SumRUB { get; set; }

    [JsonProperty(PropertyName = "sum_usd")]
    public Dictionary<string, int> SumUSD { get; set; }
}
