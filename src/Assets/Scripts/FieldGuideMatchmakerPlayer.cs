using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

/// <summary>
/// Field guide matchmaker player class - represents a potential match.
/// </summary>
namespace Evo.FieldGuide
{
	/// <summary>
	/// One matchmaking slot. It shows either a found player or the empty-slot text.
	/// </summary>
	public class FieldGuideMatchmakerPlayer : MonoBehaviour 
	{
		/// <summary>
		/// The player name.
		/// </summary>
		public TextMeshProUGUI PlayerName;

		/// <summary>
		/// The player text.
		/// </summary>
		public Localize PlayerText;

		/// <summary>
		/// The player avatar.
		/// </summary>
		public ColorAvatar PlayerAvatar;

		/// <summary>
		/// The player box.
		/// </summary>
		public Image PlayerBox;

		/// <summary>
		/// The player paint mask.
		/// </summary>
		public RectTransform PlayerPaintMask;

		/// <summary>
		/// The player type paint.
		/// </summary>
		public Image PlayerTypePaint;

		/// <summary>
		/// The empty player box.
		/// </summary>
		public Image EmptyPlayer;

		/// <summary>
		/// The empty text.
		/// </summary>
		public Localize EmptyText;

		/// <summary>
		/// The remove animator.
		/// </summary>
		public Animator RemoveAnimator;

		/// <summary>
		/// The action particles.
		/// </summary>
		public ParticleSystem Action;

		/// <summary>
		/// The dust particles.
		/// </summary>
		public ParticleSystem Dust;

		/// <summary>
		/// Set on initialization; the FGM parent object.
		/// </summary>
		[HideInInspector]
		public FieldGuideMatchmaker Parent;

		/// <summary>
		/// Private vars.
		/// </summary>
		private bool _isActivated = true;

		/// <summary>
		/// Gets a value indicating whether the player is activated.
		/// </summary>
		/// <value><c>true</c> if is activated; otherwise, <c>false</c>.</value>
		public bool IsActivated 
		{
			// Starts true, so the first animated deactivation plays dust even if the slot never
			// showed a player.
			get { return _isActivated; }
		}

		/// <summary>
		/// Activates the player.
		/// </summary>
		public void ActivatePlayer()
		{
			// The action particles play on every call, even if the slot is already active.
			Action.Play();

			// The objects shown here must mirror the ones hidden in DeactivatePlayer.
			PlayerName.gameObject.SetActive(true);
			PlayerAvatar.gameObject.SetActive(true);
			PlayerPaintMask.gameObject.SetActive(true);
			PlayerBox.gameObject.SetActive(true);

			EmptyText.gameObject.SetActive(false);

			_isActivated = true;
		}

		/// <summary>
		/// Updates the player.
		/// </summary>
		/// <param name="player">Player name.</param>
		/// <param name="avatar">Avatar sprite.</param>
		/// <param name="primaryColor">Primary color.</param>
		/// <param name="secondaryColor">Secondary color.</param>
		public void UpdatePlayer(string player, Sprite avatar, Color primaryColor, Color secondaryColor)
		{
			// Only changes the name and avatar. Call ActivatePlayer to make them visible.
			PlayerName.SetText(player);
			PlayerAvatar.SetAvatar(avatar, primaryColor, secondaryColor);
		}

		/// <summary>
		/// Deactivates the player.
		/// </summary>
		/// <param name="animate">Display dust cloud.</param>
		public void DeactivatePlayer(bool animate)
		{
			// Dust plays only when a filled slot is emptied with animation. Emptying a slot that
			// is already empty stays silent.
			if (_isActivated && animate)
			{
				Dust.Play();
			}

			PlayerName.gameObject.SetActive(false);
			PlayerAvatar.gameObject.SetActive(false);
			PlayerPaintMask.gameObject.SetActive(false);
			PlayerBox.gameObject.SetActive(false);

			EmptyText.gameObject.SetActive(true);

			_isActivated = false;
		}
	}
}
