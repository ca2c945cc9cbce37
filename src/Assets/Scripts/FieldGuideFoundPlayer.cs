using UnityEngine;

/// <summary>
/// Field guide found player (for matchmaking).
/// </summary>
namespace Evo.FieldGuide
{
	/// <summary>
	/// Hooks called from the found-player animation. Each one forwards to the matchmaker or plays
	/// an effect, so Parent and Found must be assigned.
	/// </summary>
	public class FieldGuideFoundPlayer : MonoBehaviour
	{
		/// <summary>
		/// The FGM parent.
		/// </summary>
		public FieldGuideMatchmaker Parent;

		/// <summary>
		/// The particles when finding a new player.
		/// </summary>
		public ParticleSystem Found;

		/// <summary>
		/// Sound effect to play when finding a new player.
		/// </summary>
		private const string PLAYER_FOUND_SFX = "Player Found";

		/// <summary>
		/// Raised when the found player compass appears.
		/// </summary>
		public void OnCompassAppear()
		{
			Parent.OnCompassReady();
		}

		/// <summary>
		/// Raised when the found player has completed the animation.
		/// </summary>
		public void OnFoundPlayerAnimationComplete()
		{
			Parent.OnFoundPlayerAnimationComplete();
		}

		/// <summary>
		/// Raised to trigger the found player particles.
		/// </summary>
		public void OnPlayParticles()
		{
			Found.Play();
		}

		/// <summary>
		/// Raised to trigger the player found sound effect.
		/// </summary>
		public void OnPlaySFX()
		{
			// The sound is fire-and-forget; no handle is kept, so it cannot be stopped from here.
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(PLAYER_FOUND_SFX);
		}
	}
}
