/*
 * A plain property bag with no logic: settable members for the referral, the offline slot id, the
 * list of slots with their versions, the slots URL and the build version.
 */
using System.Collections.Generic;

/// <summary>
/// Build settings shipped in Resources/SlotVariables.
/// </summary>
public class SlotVariables
{
    public string Referral { get; set; }
    public string SecurityKey { get; set; }
    public string OfflineSlotId { get; set; }
    public List<SlotInfo> Slots { get; set; }
    public string ProductionSlotsUrl { get; set; }
    public string BuildVersion { get; set; }
}
