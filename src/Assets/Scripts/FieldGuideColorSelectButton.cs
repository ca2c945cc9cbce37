using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Field guide color select button class.
/// </summary>
namespace Evo.FieldGuide
{
	/// <summary>
	/// A button for one avatar or color choice, shown with a tinted avatar preview.
	/// </summary>
	public class FieldGuideColorSelectButton : MonoBehaviour
	{
		/// <summary>
		/// The background.
		/// </summary>
		public Image Background;

		/// <summary>
		/// The color avatar image.
		/// </summary>
		public ColorAvatar AvatarImage;

		/// <summary>
		/// Set when initialized; the FGM parent object for human avatar selection.
		/// </summary>
		[HideInInspector]
		public FieldGuidePlayerAvatar PlayerParent;

		/// <summary>
		/// Set when initialized; the FGM parent object for human color selection.
		/// </summary>
		[HideInInspector]
		public FieldGuidePlayerColor ColorParent;

		/// <summary>
		/// Set when initialized; the index of avatar represented by the button.
		/// </summary>
		[HideInInspector]
		public int AvatarIndex;

		/// <summary>
		/// Set when initialized; the index of color represented by the button.
		/// </summary>
		[HideInInspector]
		public int ColorIndex;

		/// <summary>
		/// Gets the color avatar image.
		/// </summary>
		/// <value>The color avatar image.</value>
		public ColorAvatar Avatar
		{
			get { return AvatarImage; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the button is enabled.
		/// </summary>
		/// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
		public bool IsEnabled
		{
			// This reflects the button's own active flag, not whether it is visible in the
			// hierarchy.
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		/// <summary>
		/// Raises the click event.
		/// </summary>
		public void OnClick()
		{
			// Both parents are checked, and each gets its own index. The color parent receives
			// ColorIndex through its SelectAvatar method.
			if (PlayerParent != null)
				PlayerParent.SelectAvatar(AvatarIndex);
			if (ColorParent != null)
				ColorParent.SelectAvatar(ColorIndex);
		}
	}
}
