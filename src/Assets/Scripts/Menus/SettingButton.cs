/*
 * Toggles the linked CommonSettings panel open or closed on click. In play space mode the button
 * starts hidden at zero scale, and InitializeButton only reactivates it.
 */
using UnityEngine;

public class SettingsButton : MonoBehaviour
{
    public bool IsPlaySpace;
    public CommonSettings SettingsMenu;
    
	private void Awake()
	{
        if(IsPlaySpace)
        {
            gameObject.transform.localScale = new Vector3(0f, 0f, 1f);
            gameObject.SetActive(false);
        }
	}

    public void InitializeButton()
    {
        if (IsPlaySpace)
        {
            gameObject.SetActive(true);
        }
    }

    public void OnSettingsClick()
    {
        if(SettingsMenu.IsSettingsOpen)
        {
            SettingsMenu.CloseSettings();
        }
        else
        {
            SettingsMenu.OpenSettings();
        }
    }
}
