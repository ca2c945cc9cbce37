/*
 * Switches a black fader image between transparent and 50 percent alpha; InitializeUI starts it
 * transparent.
 */
using UnityEngine;
using UnityEngine.UI;

public class SequenceFadeUI : MonoBehaviour
{
    public Image Fader;

    private readonly Color DISABLED_COLOR = new Color(0, 0, 0, 0);
    private readonly Color ENABLED_COLOR = new Color(0, 0, 0, 0.5f);

    public void InitializeUI()
    {
        DisableFader();
    }

    public void DisableFader()
    {
        Fader.color = DISABLED_COLOR;
    }

    public void EnableFader()
    {
        Fader.color = ENABLED_COLOR;
    }
}
