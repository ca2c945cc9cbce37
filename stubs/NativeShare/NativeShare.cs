// Stand-in for NativeShare (the native share sheet plug-in): gathers what to share; Share logs it and keeps it as what
// the share sheet was last given (Shared).
using System.Collections.Generic;
using UnityEngine;

public class NativeShare
{
    private readonly List<string> _files = new List<string>();
    private string _text = string.Empty;

    /// <summary>What the share sheet was given, oldest first.</summary>
    public static readonly List<NativeShare> Shared = new List<NativeShare>();

    public string Text => _text;
    public IReadOnlyList<string> Files => _files;

    public NativeShare AddFile(string filePath, string mime = null)
    {
        if (!string.IsNullOrEmpty(filePath)) _files.Add(filePath);
        return this;
    }

    public NativeShare SetText(string text)
    {
        _text = text ?? string.Empty;
        return this;
    }

    public void Share()
    {
        Shared.Add(this);
        Debug.Log($"NativeShare: text \"{_text}\", files [{string.Join(", ", _files)}]");
    }
}
