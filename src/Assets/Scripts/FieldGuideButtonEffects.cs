using UnityEngine;
using UnityEngine.UI;
using BlendModes;
using TMPro;

/// <summary>
/// Field guide button effects class.
/// </summary>
namespace Evo.FieldGuide
{
	/// <summary>
	/// Adds hover feedback (outline, blend effect and text underlay) to a button while it is
	/// interactable.
	/// </summary>
	public class FieldGuideButtonEffects : MonoBehaviour
	{
		/// <summary>
		/// The button to apply effects.
		/// </summary>
		public Button Button;

		/// <summary>
		/// The button outline.
		/// </summary>
		public Outline ButtonOutline;

		/// <summary>
		/// The blend mode effect.
		/// </summary>
		public BlendModeEffect Effect;

		/// <summary>
		/// The button text mesh.
		/// </summary>
		public TextMeshProUGUI TextMesh;

		/// <summary>
		/// The button text material.
		/// </summary>
		private Material _textMaterial;

		/// <summary>
		/// Called on scene start.
		/// </summary>
		void Start()
		{
			// TextMesh Pro's fontMaterial gives this text its own material instance, so keyword
			// changes here do not affect other text using the same font asset.
			if (TextMesh != null)
				_textMaterial = TextMesh.fontMaterial;
		}

		/// <summary>
		/// Raises the enter event.
		/// </summary>
		public void OnEnter()
		{
			// Buttons that are not interactable get no hover feedback.
			if (Button.interactable)
			{
				if (ButtonOutline != null)
					ButtonOutline.enabled = true;
				
				if (Effect != null)
					Effect.enabled = true;
				
				if (TextMesh != null)
				{	
					// Hover switches the underlay to the outer style, and exit switches it back to
					// inner.
					_textMaterial.EnableKeyword("UNDERLAY_ON");
					_textMaterial.DisableKeyword("UNDERLAY_INNER");
				}
			}
		}

		/// <summary>
		/// Raises the exit event.
		/// </summary>
		public void OnExit()
		{
			if (Button.interactable)
			{
				if (ButtonOutline != null)
					ButtonOutline.enabled = false;

				if (Effect != null)
					Effect.enabled = false;
				
				if (TextMesh != null)
				{	
					_textMaterial.EnableKeyword("UNDERLAY_INNER");
					_textMaterial.DisableKeyword("UNDERLAY_ON");
				}
			}
		}
	}
}
