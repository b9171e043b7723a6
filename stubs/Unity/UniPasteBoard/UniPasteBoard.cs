// Stand-in for the UniPasteBoard plugin: the device clipboard as one string.
public static class UniPasteBoard
{
    private static string clipboard = "";

    public static void SetClipBoardString(string text)
    {
        clipboard = text ?? "";
    }

    public static string GetClipBoardString()
    {
        return clipboard;
    }
}
