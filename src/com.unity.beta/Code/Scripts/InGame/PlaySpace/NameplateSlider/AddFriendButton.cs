/*
 * Shows a hover-able add-friend control on another player's nameplate. When it is clicked, it
 * plays a slide animation on the nameplate's animator that depends on the nameplate's position,
 * then sends a friend request for the stored PID. Initialize must run first: it removes the
 * control for AI players and for players who are already friends, and otherwise records the PID
 * that the click handler sends.
 */
using UnityEngine;
using Core.API;
using Facebook.Unity;

namespace Evo.PlaySpace
{
    public class AddFriendButton : MonoBehaviour
    {
        public SpriteRenderer SpriteRenderer;
        public Sprite HoverSprite;
        public Sprite DefaultSprite;
        public int PlayerIndex;
        public string PID;
        public NameplateSlider NameplateSlider;
        private bool _isMouseUp;
        private const string LEFT_ADD_FRIEND_ANIMATION = "NP_LeftAddFriend";
        private const string TOP_ADD_FRIEND_ANIMATION = "NP_TopAddFriend";
        private const string RIGHT_ADD_FRIEND_ANIMATION = "NP_RightAddFriend";


        /// <summary>
        /// Destroy takes effect at the end of the frame, so the early returns leave PID and
        /// PlayerIndex unset on an object that is about to be removed. An existing friend is
        /// matched by exact string equality between PlayFabID and the player's PID.
        /// </summary>
        public void Initialize(PlayerState ps, int playerIndex)
        {
            if (ps.Type == "AI")
            {
                Destroy(gameObject);

                return;
            }

            for (int i = 0; i < PlatformManager.Instance.Friends.Count; ++i)
            {
                if (PlatformManager.Instance.Friends[i].PlayFabID.Equals(ps.PID))
                {
                    Destroy(gameObject);
                    return;
                }
            }

            PID = ps.PID;
            PlayerIndex = playerIndex;
        }

        private void OnMouseUpAsButton()
        {
            _isMouseUp = true;
            string animationToPlay = GetAnimationToPlay();

            // Positions other than Left, Top and Right yield an empty name, so no animation plays
            // but the friend request below is still sent.
            if (animationToPlay != string.Empty)
            {
                NameplateSlider.NameplateSliderAnimator.Play(animationToPlay);
            }
            
            PlatformManager.Instance.AddFriend(PID);
        }

        private string GetAnimationToPlay()
        {
            switch (NameplateSlider.PlayerPosition)
            {
                case PlayerPosInPlaySpace.Left:
                {
                    return LEFT_ADD_FRIEND_ANIMATION;
                }
                case PlayerPosInPlaySpace.Top:
                {
                    return TOP_ADD_FRIEND_ANIMATION;
                }
                case PlayerPosInPlaySpace.Right:
                {
                    return RIGHT_ADD_FRIEND_ANIMATION;
                }
            }

            return string.Empty;
        }
        
        /// <summary>
        /// The hover sprite is not applied while a drag is in progress, but OnMouseExit always
        /// restores the default sprite.
        /// </summary>
        private void OnMouseEnter()
        {
            if (EvoManager.Instance.PlaySpaceController.DragController.IsDragging())
            {
                return;
            }

            SpriteRenderer.sprite = HoverSprite;
        }

        private void OnMouseExit()
        {
            SpriteRenderer.sprite = DefaultSprite;
        }
    }
}
