// Stand-in for NativeShare (the native share sheet plug-in): gathers what to share; Share only logs it.
using System.Collections.Generic;
using UnityEngine;

public class NativeShare
{
    private readonly List<string> _files = new List<string>();
    private string _text = string.Empty;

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

    public void Share() => Debug.Log($"NativeShare: text \"{_text}\", files [{string.Join(", ", _files)}]");
}
