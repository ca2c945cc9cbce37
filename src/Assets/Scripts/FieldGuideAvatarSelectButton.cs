using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Field guide avatar select button class.
/// </summary>
namespace Evo.FieldGuide
{
	/// <summary>
	/// A button for one avatar choice, optionally paired with a color index for species selection.
	/// </summary>
	public class FieldGuideAvatarSelectButton : MonoBehaviour 
	{
		/// <summary>
		/// The locked button.
		/// </summary>
		public Button LockedButton;

		/// <summary>
		/// The avatar button.
		/// </summary>
		public Button AvatarButton;

		/// <summary>
		/// The background.
		/// </summary>
		public Image Background;

		/// <summary>
		/// The avatar image.
		/// </summary>
		public Image AvatarImage;

		/// <summary>
		/// Set when initialized; the FGM parent object for human avatar selection.
		/// </summary>
		[HideInInspector]
		public FieldGuidePlayerAvatar PlayerParent;

		/// <summary>
		/// Set when initialized; the FGM parent object for species avatar selection.
		/// </summary>
		[HideInInspector]
		public FieldGuideSpeciesAvatar SpeciesParent;

		/// <summary>
		/// Set when initialized; the index of avatar sprite represented by the button.
		/// </summary>
		[HideInInspector]
		public int AvatarIndex;

		/// <summary>
		/// Set when initialized; the index of avatar color represented by the button.
		/// </summary>
		[HideInInspector]
		public int AvatarColorIndex;
		
		/// <summary>
		/// Gets or sets the displayed avatar sprite.
		/// </summary>
		/// <value>The avatar sprite.</value>
		public Sprite Avatar
		{
			get { return AvatarImage.sprite; }
			set { AvatarImage.sprite = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the button is enabled.
		/// </summary>
		/// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
		public bool IsEnabled
		{
			// This reflects the button's own active flag, so it can read true while a parent
			// object is hidden.
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		/// <summary>
		/// Raises the click event.
		/// </summary>
		public void OnClick()
		{
			// Both parents are checked independently, so if both are set, both receive the click.
			// The player parent gets only the avatar index.
			if (PlayerParent != null)
				PlayerParent.SelectAvatar(AvatarIndex);
			if (SpeciesParent != null)
				SpeciesParent.SelectAvatar(AvatarIndex, AvatarColorIndex);
		}
	}
}
