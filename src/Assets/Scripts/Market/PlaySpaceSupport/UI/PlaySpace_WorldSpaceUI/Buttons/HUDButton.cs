/*
 * Drives a 3D HUD button through Animator triggers, with subclasses filling in MouseUpHUDButton
 * and OnButtonClicked. A click is split across calls: OnMouseDown accepts the press only when the
 * user has control, and OnMouseUpAsButton accepts the release only after an accepted press. On
 * release it runs the MouseUpHUDButton hook, disables the collider and fires the release
 * animation. The collider stays off, and OnButtonClicked waits, until OnMouseUpComplete is called.
 * Hover and exit play or reset the animation, and the _isMouseUp flag keeps an exit from cutting a
 * pending release short.
 */
using UnityEngine;
using DG.Tweening;


namespace Zalrevia.PlaySpace
{
	public class HUDButton : MonoBehaviour
	{
		public Animator Animator;

		private BoxCollider _boxCollider;
		public Transform MeshTransform;
		public Renderer MeshRenderer;



		public float BUTTON_HIGHLIGHT_VALUE = 0.4f;

		private const string HOVER_START = "HoverStart";
		private const string MOUSE_DOWN = "MouseDown";
		private const string MOUSE_UP = "MouseUp";
		private const float MOUSE_UP_TIME = .833f;

        private Vector3 _meshOriginalLocalPosition;
        private Vector3 _meshOriginalLocalRotation;

        public ParticleSystem FX_ButtonPressed;
        public Texture ButtonDefault;
        public Texture ButtonHover;


		private bool _isMouseDown = false;
		private bool _isMouseUp = false;


        private void Awake()
		{
			_boxCollider = GetComponent<BoxCollider>();
            // The rest pose is captured here so OnMouseExit can undo any offset the animator left
            // on the mesh.
            _meshOriginalLocalPosition = MeshTransform.localPosition;
            _meshOriginalLocalRotation = MeshTransform.localRotation.eulerAngles;
		}

		private void OnMouseDown()
		{
			// With no sequence manager, presses are always accepted; with one, they are accepted
			// only while it reports that the user has control.
			if (Evo.EvoManager.Instance.PlaySpaceController.SequenceManager != null &&!Evo.EvoManager.Instance.PlaySpaceController.SequenceManager.DoesUserHaveControl)
				return;

			_isMouseDown = true;
			if (!Animator.isActiveAndEnabled)
				Animator.enabled = true;
			Animator.SetTrigger(MOUSE_DOWN);
		}


		private void OnMouseUpAsButton()
		{
			// A release with no accepted press, such as one blocked by the control check above, is
			// ignored.
			if (!_isMouseDown)
				return;
                        
			MouseUpHUDButton();

            _isMouseDown = false;
            _isMouseUp = true;
            // The collider stays disabled until OnMouseUpComplete, so repeat clicks during the
            // release animation are not registered.
            _boxCollider.enabled = false;
            if(FX_ButtonPressed != null)
			{
                FX_ButtonPressed.Play();
			}

			if (!Animator.isActiveAndEnabled)
				Animator.enabled = true;
			Animator.SetTrigger(MOUSE_UP);
		}

		public virtual void MouseUpHUDButton()
		{
			
		}

		/// <summary>
		/// Second half of a click: it re-enables input, clears the pending-release flag, then runs
		/// the subclass action. Nothing in this class calls it.
		/// </summary>
		public void OnMouseUpComplete()
		{
			_boxCollider.enabled = true;
			_isMouseUp = false;
			OnButtonClicked();
		}

		public virtual void OnButtonClicked()
		{

		}

		private void OnMouseEnter()
		{
			// No hover animation plays while something is being dragged.
			if (Evo.EvoManager.Instance.PlaySpaceController.DragController.IsDragging())
				return;

			if (!Animator.isActiveAndEnabled)
				Animator.enabled = true;
			Animator.SetTrigger(HOVER_START);
		}


        private void OnMouseExit()
		{
			// While a release is pending, the animation keeps running. Otherwise the animator is
			// switched off and the mesh snaps back to the pose captured in Awake.
			if (!_isMouseUp)
			{
				Animator.StopPlayback();
				Animator.enabled = false;
				MeshTransform.localPosition = _meshOriginalLocalPosition;
				MeshTransform.localRotation = Quaternion.Euler(_meshOriginalLocalRotation);
			}
		}

		public void SetButtonHighlight(bool turnHighlighton, float duration)
		{
			// With the default value, turning the highlight on tweens the material's
			// "_Highlighting" to 0.4 over the given duration, and turning it off tweens it back to
			// 0.
			float value = turnHighlighton ? BUTTON_HIGHLIGHT_VALUE : 0f;
			MeshRenderer.material.DOFloat(value, "_Highlighting", duration);
		}

		public void OnPlayParticle()
		{
		}



		public void ToggleActive(bool isActive)
		{
			_boxCollider.enabled = isActive;
		}

		public bool ReceivedMouseUp()
		{
			return _isMouseUp;
		}
	}

}
