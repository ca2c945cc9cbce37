/*
 * Renders an avatar through a per-instance copy of its material, driving shader properties from
 * public status flags. Update tracks which look is applied in the "showing" flags, so sepia and
 * overlay values are written only when a state changes. Otherwise it just pushes the current
 * Opacity each frame. Human avatars switch between offline, busy and normal looks; non-human ones
 * switch between undiscovered, locked and normal. SetAvatar feeds the face texture and two tint
 * colors into the same material copy.
 */
using UnityEngine;
using UnityEngine.UI;


public class ColorAvatar : MonoBehaviour
{
	public Image Avatar;
    public bool IsHuman;
    public bool Busy;
    public bool Offline;
    public bool Undiscovered;
    public bool Locked;

    /// <summary>
    /// This lets SetAvatar initialize the avatar itself if it runs before Awake.
    /// </summary>
    private bool _initialized = false;

    private bool _offlineShowing = false;
    private bool _busyShowing = false;
    private bool _undiscoveredShowing = false;
    private bool _lockedShowing = false;

    public int Stencil = 1;
    public float Opacity = 1f;

	private void Awake()
	{
        Initialize();
	}

	public void Initialize()
	{
		_initialized = true;
		// The material is copied so that stencil, tint and status changes affect only this Image
		// and not others sharing the original.
		Avatar.material = Instantiate(Avatar.material);
        Avatar.material.SetFloat("_Stencil", Stencil);
	}

    private void Update()
    {
        if (IsHuman)
        {

            // Offline wins over Busy: once the offline look is applied, the busy branch requires
            // !Offline and never runs while both are set.
            if (Offline && !_offlineShowing)
            {
                _offlineShowing = true;
                _busyShowing = false;
                Avatar.material.SetFloat("_Sepia", 1f);
                Avatar.material.SetFloat("_Opacity", 1f);
                Opacity = 1f;
            }
			else if (!Offline && Busy && !_busyShowing)
            {
                _busyShowing = true;
                _offlineShowing = false;
                Avatar.material.SetFloat("_Sepia", 0f);
                Avatar.material.SetFloat("_Opacity", 0.5f);
                Opacity = 0.5f;
            }
			else if (!Offline && !Busy && (_busyShowing || _offlineShowing))
            {
                _busyShowing = false;
                _offlineShowing = false;
                Avatar.material.SetFloat("_Sepia", 0f);
                Avatar.material.SetFloat("_Opacity", Opacity);
                Opacity = 1f;
            }
            else
				Avatar.material.SetFloat("_Opacity", Opacity);
            
        }
        else
        {
            // These branches set "_UndiscoveredLocked" to 0 for undiscovered and to 1 for locked,
            // with full sepia and overlay in both cases.
            if (Undiscovered && !_undiscoveredShowing)
            {
                _undiscoveredShowing = true;
                _lockedShowing = false;
                Avatar.material.SetFloat("_Sepia", 1f);
                Avatar.material.SetFloat("_OverlayAmount", 1f);
                Avatar.material.SetInt("_UndiscoveredLocked", 0);
                Avatar.material.SetFloat("_Opacity", Opacity);
            }
            else if (Locked && !_lockedShowing)
            {
                _undiscoveredShowing = false;
                _lockedShowing = true;
                Avatar.material.SetFloat("_Sepia", 1f);
                Avatar.material.SetFloat("_OverlayAmount", 1f);
                Avatar.material.SetInt("_UndiscoveredLocked", 1);
                Avatar.material.SetFloat("_Opacity", Opacity);

            }
            else if (!Undiscovered && !Locked && (_undiscoveredShowing || _lockedShowing))
            {
                _undiscoveredShowing = false;
                _lockedShowing = false;
                Avatar.material.SetFloat("_Sepia", 0f);
                Avatar.material.SetFloat("_OverlayAmount", 0f);
                Avatar.material.SetFloat("_Opacity", Opacity);
            }
            else
                Avatar.material.SetFloat("_Opacity", Opacity);
        }
    }


	public void SetAvatar(Sprite avatar, Color primary, Color secondary)
	{
        if (!_initialized)
            Initialize();

		// Only widths are compared. A sprite whose rect is narrower than its texture, as in an
		// atlas, has its pixels copied into a new texture of the rect's size. Unity's GetPixels
		// requires the source texture to be readable.
		if (avatar.rect.width != avatar.texture.width)
		{
			Texture2D tex = new Texture2D((int)avatar.rect.width, (int)avatar.rect.height);
			Color[] pixels = avatar.texture.GetPixels((int)avatar.textureRect.x,
															   (int)avatar.textureRect.y,
															   (int)avatar.textureRect.width,
															   (int)avatar.textureRect.height);
			tex.SetPixels(pixels);
			tex.Apply();

			Avatar.material.SetTexture("_Face", tex);
		}
		else
		{
			Avatar.material.SetTexture("_Face", avatar.texture);
		}
        
		Avatar.material.SetColor("_ColorA", primary);
		Avatar.material.SetColor("_ColorB", secondary);
	}
}
