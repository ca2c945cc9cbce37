/*
 * On-screen card object. It binds a game card and its container and coordinates the card's view,
 * animator and glow. Initialize attaches a card, and Reset clears every field and flag so CardPool
 * can reuse the object. Selection works in order: OnSelection unparents the card and stores its
 * pose, OnDrag moves it to the pointer, and OnDeselection either only clears state or also returns
 * the card to the stored pose under its container. Hover methods move only the cardMesh child, so
 * the root transform and its stored pose stay as they are.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class CardUI : MonoBehaviour
    {
        [HideInInspector] public Core.API.Card card;
        /// <summary>
        /// ScaleFromSmallToNormal restores the normal scale only while this is true.
        /// </summary>
        [HideInInspector] public bool isZoomedOut;
        /// <summary>
        /// While true, OnSelection keeps the pose stored earlier instead of overwriting it.
        /// </summary>
        [HideInInspector] public bool isSelectedForDiscard;
        [HideInInspector] public CardContainer CardContainer;

        public CardView CardView;
        public CardAnimator CardAnimator;
        public Transform FoodLeaf;
        public CardGlow CardGlow;
        public bool IsBeingDragged;
        public bool CanBeHovered;
        public bool IsBeingHovered;

        /// <summary>
        /// Fetched in Awake; SetColliderEnabled depends on it.
        /// </summary>
        private BoxCollider _boxCollider;
        private Vector3 _normalScale;
        private Vector3 _zoomedOutScale;
        private Vector3 _worldPos;
        private Quaternion _rotation;

        private const float CARD_SCALE = 0.45f;
        private const float HOVER_Z_OFFSET_TOUCH = 3f; // Increased the Z because if the player uses a finger/stylus the card would be hidden under the finger

        private const float CARD_Z_HOVER = -8.5f;
        private const float CARD_Y_HOVER = 1.65f;
        private const float CARD_Z_HOVER_TWEEN_OFFSET = 1f;
        private const float CARD_HOVER_TRANSITION_DURATION = 0.5f;

        private const float TOOLTIP_INTELLIGENCE_DELAY = 0.25f;
        private const string TOOLTIP_INTELLIGENCE_TERM = "Tooltip_Intelligence";
        private const float TOOLTIP_INTELLIGENCE_X_OFFSET = 4.5f;
        private const float TOOLTIP_INTELLIGENCE_Y_OFFSET = -2;

        /// <summary>
        /// World position captured in OnSelection; OnDeselection moves the card back here.
        /// </summary>
        [HideInInspector]
        public Vector3 StoredWorldPos
        {
            get
            {
                return _worldPos;
            }

            set
            {
                _worldPos = value;
            }
        }

        /// <summary>
        /// Rotation captured together with StoredWorldPos and restored with it.
        /// </summary>
        [HideInInspector]
        public Quaternion StoredRotation
        {
            get
            {
                return _rotation;
            }

            set
            {
                _rotation = value;
            }
        }

        private void Awake()
        {
            // The prefab's scale is taken once so Reset and ScaleFromSmallToNormal can restore it;
            // the zoomed-out scale is 35% of it, e.g. 1 becomes 0.35.
            _normalScale = transform.localScale;
            _zoomedOutScale = _normalScale * 0.35f;
			_boxCollider = GetComponent<BoxCollider>();
        }

        /// <summary>
        /// Throws on a null card, but the container may be null. OnDeselection with resetPos later
        /// needs a container.
        /// </summary>
        public void Initialize(Core.API.Card card, CardContainer cardContainer)
        {
            if (card == null)
            {
                throw new Exception("Card can't be null");
            }

            this.card = card;
            this.CardContainer = cardContainer;
            // The glow is cleared before renderers are switched on, so a reused card does not show
            // a leftover glow.
            this.UpdateGlowOnCard(GlowState.None);
            this.CardView.EnableRenderers(true);

        }

        /// <summary>
        /// Returns the card to a neutral pooled state. The card is cleared before the glow update,
        /// which is fine because GlowState.None does not read the card.
        /// </summary>
        public void Reset()
        {
            this.transform.SetParent(null);
            this.transform.localScale = _normalScale;
            this.card = null;
            this.CardContainer = null;

            // A disabled Animator stops updating, so no clip keeps moving the card while it is
            // pooled.
            CardAnimator.ObjectAnimator.enabled = false;

            // Scale was already set to normal above, so this call only clears isZoomedOut.
            this.ScaleFromSmallToNormal();
            this.isSelectedForDiscard = false;
            this.CardView.cardMesh.gameObject.SetActive(true);
            this.UpdateGlowOnCard(GlowState.None);
			// Hovering stays off after Reset; ResetUIBools is what turns it back on.
			this.CanBeHovered = false;
            this.IsBeingDragged = false;
            this.IsBeingHovered = false;
            this.SetColliderEnabled(true);
            this.CardView.SetLayer(false);
        }

        public void ResetUIBools()
        {
            this.CanBeHovered = true;
            this.IsBeingDragged = false;
            this.IsBeingHovered = false;
        }

        public void KillMagnifyTween()
        {
            // DOKill(true) jumps running tweens to their end values, unlike the DOKill(false)
            // calls below, which stop tweens where they are.
            this.CardView.cardMesh.transform.DOKill(true);
        }

        public void MagnifyInHand()
        {
            this.CardView.cardMesh.transform.DOKill(false);

            float cardZ = CARD_Z_HOVER;

            cardZ = -5.5f;

            // cardZ is -5.5 here, so the mesh is placed at root x, y 1.65, z -5.5, doubled in
            // size, and then slides to z -4.5 over 0.5 s.
            this.CardView.cardMesh.transform.position = new Vector3(this.transform.position.x, CARD_Y_HOVER, cardZ);
            this.CardView.cardMesh.transform.rotation = Quaternion.identity;
            this.CardView.cardMesh.transform.localScale = Vector3.one * 2;

            this.CardView.cardMesh.transform.DOMoveZ(cardZ + CARD_Z_HOVER_TWEEN_OFFSET, CARD_HOVER_TRANSITION_DURATION);
        }

        public void SetBackInHandLocal()
        {
            this.CardView.cardMesh.transform.DOKill(false);
            this.CardView.cardMesh.transform.localRotation = Quaternion.identity;
            this.CardView.cardMesh.transform.localScale = Vector3.one;
            // Starts the mesh 2 units along +z from the root and slides it back onto the root over
            // 0.5 s.
            this.CardView.cardMesh.transform.position = this.transform.position + (Vector3.forward * 2);
            this.CardView.cardMesh.transform.DOMove(this.transform.position, CARD_HOVER_TRANSITION_DURATION);
        }

        public void CardHoverOpponent()
        {
            CardView.cardMesh.transform.DOKill(false);
            // An opponent's card lifts by 1.5 local z over 0.25 s; SetBackInHandOpponent returns
            // it to 0.
            this.CardView.cardMesh.transform.DOLocalMoveZ(1.5f, TOOLTIP_INTELLIGENCE_DELAY);
        }

        public void SetBackInHandOpponent()
        {
            this.CardView.cardMesh.transform.DOKill(false);
            this.CardView.cardMesh.transform.DOLocalMoveZ(0f, TOOLTIP_INTELLIGENCE_DELAY);
        }

        public void OnSelection(Vector3 worldPosition)
        {
            this.UpdateGlowOnCard(GlowState.None);

            (this.transform as Transform).SetParent(null);

            // The pose is stored only on the first selection. A card already selected for discard
            // keeps its original hand pose to return to.
            if (!this.isSelectedForDiscard)
            {
                this.StoredWorldPos = this.transform.position;
                this.StoredRotation = this.transform.rotation;
            }

            this.transform.rotation = Quaternion.Euler(0, 0, 0);
            Core.API.Phase phase = EvoManager.Instance.EvoAPI.ActivePhase;
            // In TRAIT_PLAY the root also shrinks to half size over 0.25 s; in both branches the
            // mesh snaps back onto the root.
            if (phase == Core.API.Phase.TRAIT_PLAY)
            {
                this.transform.DOScale(0.5f, TOOLTIP_INTELLIGENCE_DELAY).SetEase(Ease.Linear);
                this.CardView.cardMesh.transform.DOKill(false);
                this.CardView.cardMesh.transform.localPosition = Vector3.zero;
                this.CardView.cardMesh.transform.localRotation = Quaternion.identity;
                this.CardView.cardMesh.transform.localScale = Vector3.one;
            }
            else
            {
                this.CardView.cardMesh.transform.DOKill(false);
                this.CardView.cardMesh.transform.localPosition = Vector3.zero;
                this.CardView.cardMesh.transform.localRotation = Quaternion.identity;
                this.CardView.cardMesh.transform.localScale = Vector3.one;
            }
            this.IsBeingDragged = true;
            this.CanBeHovered = false;
        }

        /// <summary>
        /// The mesh and the drag/hover/discard flags are always reset. Without resetPos the card
        /// stays where it is, unparented, and CanBeHovered is unchanged.
        /// </summary>
        public void OnDeselection(bool snapInstantly, bool resetPos = false)
        {
            this.CardView.cardMesh.transform.DOKill(false);

            this.CardView.cardMesh.transform.localPosition = Vector3.zero;
            this.CardView.cardMesh.transform.localRotation = Quaternion.identity;
            this.CardView.cardMesh.transform.localScale = Vector3.one;

            this.IsBeingDragged = false;
            this.IsBeingHovered = false;
            this.isSelectedForDiscard = false;
            Core.API.Phase phase = EvoManager.Instance.EvoAPI.ActivePhase;
            if (resetPos)
            {
                // In TRAIT_PLAY the card scales back to 1 from OnSelection's 0.5. These move and
                // rotate tweens start in addition to those in the branch below.
                if (phase == Core.API.Phase.TRAIT_PLAY)
                {
                    this.transform.DOMove(this.StoredWorldPos, TOOLTIP_INTELLIGENCE_DELAY).OnComplete(() =>
                    {
                        this.CanBeHovered = true;

                    });
                    this.transform.DORotateQuaternion(this.StoredRotation, TOOLTIP_INTELLIGENCE_DELAY);
                    this.transform.DOScale(1f, TOOLTIP_INTELLIGENCE_DELAY).SetEase(Ease.Linear);
                }

                // Requires CardContainer to be set, as Initialize does. The world position is
                // kept, so the card moves in world space into its slot.
                this.transform.SetParent((this.CardContainer as CardContainer).transform);

                if (snapInstantly)
                {
                    this.transform.position = this.StoredWorldPos;
                    this.transform.rotation = this.StoredRotation;
                    // With an instant snap, hovering is allowed at once; otherwise it waits for
                    // the move tween to complete.
                    this.CanBeHovered = true;
                }
                else
                {
                    this.transform.DOMove(this.StoredWorldPos, TOOLTIP_INTELLIGENCE_DELAY).OnComplete(() =>
                    {
                        this.CanBeHovered = true;
                    });
                    this.transform.DORotateQuaternion(this.StoredRotation, TOOLTIP_INTELLIGENCE_DELAY);
                }
                // A card put back into the hand glows as available again.
                this.UpdateGlowOnCard(GlowState.Available);
            }
        }

        public void OnDrag(Vector3 worldPosition)
        {
            // Follows the pointer directly, with no smoothing.
            this.transform.position = worldPosition; 
        }

        public void ScaleFromSmallToNormal()
        {
            if (this.isZoomedOut)
            {
                this.isZoomedOut = false;
                this.transform.localScale = _normalScale; 
            }
        }

        public void RotateCardFaceUp()
        {
            // Adds 180 degrees about z to the current rotation, so calling it twice brings the
            // card back to where it started.
            this.transform.rotation = Quaternion.Euler(this.transform.rotation.eulerAngles + new Vector3(0, 0, 180));
        }

        /// <summary>
        /// Selected uses SelectedGlow's defaults, so it changes brightness only.
        /// </summary>
        public void UpdateGlowOnCard(GlowState state)
        {
            switch (state)
            {
                case GlowState.None:
                    this.CardGlow.NoGlow();
                    break;
                case GlowState.Available:
                    this.CardGlow.AvailableGlow();
                    break;
                case GlowState.Selected:
                    this.CardGlow.SelectedGlow();
                    break;
            }
        }

        public void SetColliderEnabled(bool isEnabled)
        {
            // Only valid after Awake has fetched the collider.
            this._boxCollider.enabled = isEnabled;
        }
    }
}
