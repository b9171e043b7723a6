// Stand-in for NGUI's NGUITools (child creation and destruction) and NGUIText (word wrap).
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    /// <summary>Destroys an object; a GameObject (or Transform) leaves its parent at once, before the deferred destroy.</summary>
    public static void Destroy(UnityEngine.Object obj)
    {
        if (!obj)
        {
            return;
        }
        GameObject go = obj as GameObject;
        Transform t = obj as Transform;
        if (t != null)
        {
            go = t.gameObject;
        }
        if (go != null)
        {
            go.transform.parent = null;
            UnityEngine.Object.Destroy(go);
        }
        else
        {
            UnityEngine.Object.Destroy(obj);
        }
    }

    public static void DestroyChildren(Transform t)
    {
        while (t.childCount != 0)
        {
            Destroy(t.GetChild(0).gameObject);
        }
    }

    /// <summary>A copy of the prefab under the parent, at its origin with scale one.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
        if (go == null || parent == null)
        {
            return go;
        }
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = new Vector3(0f, 0f, 0f);
        t.localScale = Vector3.one;
        return go;
    }
}

/// <summary>
/// Word wrap in characters: rectWidth is the line width in characters and maxLines the line limit
/// (0 = no limit for either). Both stay 0 unless a host sets them, so by default the text passes
/// through unchanged.
/// </summary>
public static class NGUIText
{
    public static int rectWidth;
    public static int maxLines;

    /// <summary>Returns false when the text needed more than maxLines lines (the rest is cut, ending in "…" with useEllipsis).</summary>
    public static bool WrapText(string text, out string finalText, bool keepCharCount, bool wrapLineColors, bool useEllipsis)
    {
        if (string.IsNullOrEmpty(text))
        {
            finalText = "";
            return true;
        }
        List<string> lines = new List<string>();
        foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
        {
            string line = "";
            foreach (string word in paragraph.Split(' '))
            {
                string rest = word;
                while (rectWidth > 0 && rest.Length > rectWidth)
                {
                    if (line.Length > 0)
                    {
                        lines.Add(line);
                        line = "";
                    }
                    lines.Add(rest.Substring(0, rectWidth));
                    rest = rest.Substring(rectWidth);
                }
                if (line.Length == 0)
                {
                    line = rest;
                }
                else if (rectWidth > 0 && line.Length + 1 + rest.Length > rectWidth)
                {
                    lines.Add(line);
                    line = rest;
                }
                else
                {
                    line += " " + rest;
                }
            }
            lines.Add(line);
        }
        bool fits = maxLines <= 0 || lines.Count <= maxLines;
        if (!fits)
        {
            lines.RemoveRange(maxLines, lines.Count - maxLines);
            if (useEllipsis)
            {
                string last = lines[lines.Count - 1];
                if (rectWidth > 0 && last.Length >= rectWidth)
                {
                    last = last.Substring(0, rectWidth - 1);
                }
                lines[lines.Count - 1] = last + "…";
            }
        }
        finalText = string.Join("\n", lines);
        return fits;
    }
}
