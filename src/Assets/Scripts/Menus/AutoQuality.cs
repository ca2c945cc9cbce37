using UnityEngine;

/// <summary>
/// Keeps the graphics quality level the player picked in the settings.
/// </summary>
public static class AutoQuality
{
    private const string QUALITY_KEY = "QualityLevel";

    public static void writeQuality(int quality)
    {
        PlayerPrefs.SetInt(QUALITY_KEY, quality);
        PlayerPrefs.Save();
    }
}
