using System.Collections.Generic;

/// <summary>
/// Cached download sizes of the slots (cache/slots-size-{platform}).
/// </summary>
public class SlotItemsList
{
    public List<SlotItem> Slots { get; set; }
}

public class SlotItem
{
    public string SlotId { get; set; }
    public long SlotFullSize { get; set; }
}
