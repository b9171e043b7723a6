/// <summary>
/// A slot of the game hall: installed Version, NewVersion offered, download place and sizes.
/// </summary>
public class SlotInfo
{
    public string Id { get; set; }
    public int Version { get; set; }
    public int NewVersion { get; set; }
    public string DownloadUrl { get; set; }
    public string DownloadVersion { get; set; }
    public bool UpdateSlot { get; set; }
    public int SlotSize { get; set; }
    public int NeedSize { get; set; }
}
