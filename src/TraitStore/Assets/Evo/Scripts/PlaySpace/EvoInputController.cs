/*
 * Turns mouse, touch, pinch and scroll-wheel input into calls on a DragController, for hover,
 * selection, dragging and drop targets, and on MobileUI, for zoom. Input arrives through
 * IT_Gesture events and through per-frame polling in Update. ShouldAllowPointerEvent lets only one
 * pointer be tracked at a time through _inputID, where -1 is the mouse and 0 or more is a touch
 * finger id. A press only records the input and checks hover. A release either ends a drag or, for
 * the mouse, selects and may start a drag that Update then follows. Sequence mode can withhold
 * control through DoesUserHaveControl.
 */
namespace Evo.PlaySpace
{
    using TMPro;
    using UnityEngine;

    public class EvoInputController : MonoBehaviour
    {
        public DragController    uiController;
        public MobileUI          mobileUI;
        public TextMeshProUGUI   MouseInfo;
        public TextMeshProUGUI   TouchInfo;


        private bool _isInputDown;
        private int _inputID;

        private bool _isDragging;

        private Vector3 _lastPosition;

        private const float NO_DRAG_DELAY = 0.5f;
        /// <summary>
        /// The -10 defaults make the first hover check and the long-press test treat no earlier
        /// input as recent: at start Time.time is above -10 + 0.5.
        /// </summary>
        private float _inputDownTime      = -10f;
        private float _inputUpTime        = -10f;


        //-------------------------------------------------------------------------
        private void OnEnable()
        {
            //register events
            IT_Gesture.onMouse1DownE    += OnMouse1Down;
            // Handlers are added here and removed in OnDisable, so a disabled controller gets no
            // gesture events.
            IT_Gesture.onMouse1UpE      += this.OnMouse1Up;
            IT_Gesture.onMouse2DownE    += this.OnMouse2Down;
            IT_Gesture.onMouse2UpE      += this.OnMouse2Up;
            IT_Gesture.onTouchDownE     += this.OnTouchDown;
            IT_Gesture.onTouchUpE       += this.OnTouchUp;
            IT_Gesture.onDraggingStartE += this.OnDrag;
            IT_Gesture.onDraggingE      += this.OnDrag;
            IT_Gesture.onPinchE         += this.OnPinch;
        }


        //-------------------------------------------------------------------------
        private void OnDisable()
        {
            //unregister events
            IT_Gesture.onMouse1DownE    -= OnMouse1Down;
            IT_Gesture.onMouse1UpE      -= this.OnMouse1Up;
            IT_Gesture.onMouse2DownE    -= this.OnMouse2Down;
            IT_Gesture.onMouse2UpE      -= this.OnMouse2Up;
            IT_Gesture.onTouchDownE     -= this.OnTouchDown;
            IT_Gesture.onTouchUpE       -= this.OnTouchUp;
            IT_Gesture.onDraggingStartE -= this.OnDrag;
            IT_Gesture.onDraggingE      -= this.OnDrag;
            IT_Gesture.onPinchE         -= this.OnPinch;
        }

        private void Update()
        {
            // Without a mouse Update does nothing, and touch input is handled only through the
            // gesture events.
            if (!Input.mousePresent)
            {
                return;
            }

            // An active mouse drag follows the live mouse position every frame, not only on
            // gesture drag events.
            if (EvoManager.Instance.PlaySpaceController != null && this.DoesUserHaveControl && this._isDragging)
            {
                this.DragHandler(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
            }
            else if (! this._isInputDown && this._lastPosition != Input.mousePosition && Time.time > this._inputUpTime + NO_DRAG_DELAY)
            {
                // Hover is rechecked only when no press is held, the mouse has moved, and 0.5 s
                // have passed since the last mouse release: a release at 3.0 s resumes hover after
                // 3.5 s.
                this._lastPosition = Input.mousePosition;
                uiController.CheckOverSelectable(Input.mousePosition);
            }

            var mouseScrollWheelDirection = Input.GetAxis("Mouse ScrollWheel");

            // Shift plus wheel zooms. When zoomed in only a scroll down zooms out, and when not
            // zoomed in only a scroll up zooms in; the other combinations are ignored.
            if (mouseScrollWheelDirection != 0 && Input.GetKey(KeyCode.LeftShift))
            {
                if (this.mobileUI.IsZoomedIn)
                {
                    if (mouseScrollWheelDirection < 0)
                    {
                        this.ScrollWheel(Input.mousePosition, zoomIn: false);
                    }
                }
                else if (mouseScrollWheelDirection > 0)
                {
                    this.ScrollWheel(Input.mousePosition, zoomIn: true);
                }
            }
        }

        /// <summary>
        /// True outside sequence mode. In sequence mode it is true only while the sequence has
        /// neither failed nor completed and the sequence manager grants control; it is always false
        /// without a play space controller.
        /// </summary>
        public bool DoesUserHaveControl
        {
            get
            {
                return EvoManager.Instance.PlaySpaceController != null &&
                       (!EvoManager.Instance.PlaySpaceController.IsSequenceMode ||
                        (!EvoManager.Instance.PlaySpaceController.SequenceManager.HasFailed &&
                         !EvoManager.Instance.PlaySpaceController.SequenceManager.HasCompleted &&
                         EvoManager.Instance.PlaySpaceController.SequenceManager.DoesUserHaveControl));
            }
        }

        /// <summary>
        /// The flags encode the event: down, drag, or both false for release.
        /// </summary>
        private bool ShouldAllowPointerEvent(bool down, bool drag, int pointerID = -1)
        {
            // A touch down while a mouse press is recorded on a device with no mouse clears that
            // press so the touch can be tracked.
            if (down && this._isInputDown && this._inputID == -1 && pointerID >= 0 && !Input.mousePresent)
            {
                this._isInputDown = false;
            }

            // A down is accepted when its pointer kind matches the device. Without control it
            // still returns true, so hover is checked, but nothing is recorded and the later
            // release is rejected.
            if (down && ! this._isInputDown)
            {
                if ((pointerID >= 0 && Input.touchSupported) || (pointerID == -1 && Input.mousePresent))
                {
                    if (this.DoesUserHaveControl)
                    {
                        this._isInputDown    = true;
                        this._inputID        = pointerID;
                        this._inputDownTime  = Time.time;
                    }

                    return true;
                }
            }

            if (drag && this._isInputDown && this.DoesUserHaveControl)
            {
                return true;
            }

            // A release is accepted only from the pointer that pressed: with finger 0 down, a
            // finger 1 release returns false.
            if (!down && !drag && this._isInputDown && this._inputID == pointerID)
            {
                this._isInputDown = false;
                return true;
            }

            return false;
        }

        private void OnDrag(DragInfo dragInfo)
        {
            // Drag events pass the default id -1, which the drag branch ignores.
            if (this.ShouldAllowPointerEvent(false, true))
            {
                this.DragHandler(dragInfo.pos);
            }
        }

        private void OnMouse1Down(Vector2 position)
        {
            if (this.ShouldAllowPointerEvent(true, false))
            {
                this.InputDownHandler(position);
            }
        }

        private void OnMouse1Up(Vector2 position)
        {
            if (this.ShouldAllowPointerEvent(false, false))
            {
                this.InputUpHandler(position, cancel: false);
            }
        }

        private void OnMouse2Down(Vector2 position)
        {
            if (!this._isInputDown && !this._isDragging)
            {
                // The right mouse button toggles zoom when nothing is pressed or dragged: in when
                // zoomed out, out when zoomed in.
                this.PinchHandler(position, !this.mobileUI.IsZoomedIn);
            }
        }

        private void OnMouse2Up(Vector2 position)
        {
            // Goes through the up handler with cancel set, so it cancels an active drag and
            // otherwise does nothing.
            this.InputUpHandler(position, cancel: true);
        }

        private void ScrollWheel(Vector2 position, bool zoomIn)
        {
            if (!this._isInputDown)
            {
                this.PinchHandler(position, zoomIn);
            }
        }

        private void OnTouchDown(Touch touch)
        {
            if (this.ShouldAllowPointerEvent(true, false, touch.fingerId))
            {
                this.InputDownHandler(touch.position);
            }
        }

        private void OnTouchUp(Touch touch)
        {
            if (this.ShouldAllowPointerEvent(false, false, touch.fingerId))
            {
                this.InputUpHandler(touch.position, cancel: false);
            }
        }

        private void DragHandler(Vector2 position)
        {
            // The DragController's result decides whether dragging continues, so a false return
            // stops Update from following the mouse.
            this._isDragging = uiController.OnDrag(position);
            this._lastPosition = position;

            uiController.CheckOverDroppable(position);
        }


        private void OnPinch(PinchInfo pinch)
        {
            // Pinches are ignored during a drag. A recorded press is dropped and hover is cleared
            // by checking Vector2.zero, and a negative magnitude means zoom in.
            if (!this._isDragging)
            {
                if (this._isInputDown)
                {
                    this._isInputDown = false;

                    this.uiController.CheckOverSelectable(Vector2.zero);
                }

                this.PinchHandler(pinch.pos1, pinch.pos2, (pinch.magnitude < 0f));
            }
        }

        private void InputDownHandler(Vector2 position)
        {
            this._lastPosition = position;
            uiController.CheckOverSelectable(position);
        }

        private void InputUpHandler(Vector2 position, bool cancel)
        {
            this._lastPosition = position;

            if (this._isDragging)
            {
                this._isDragging = false;

                uiController.EndDragging(position, cancel);
            }
            else if (! cancel)
            {
                // A mouse release records the up time used by Update's hover delay and passes
                // OnSelect whether the button was held longer than 0.5 s: down at 2.0 s and up at
                // 2.7 s gives true. If OnSelect returns true, a drag starts at once from the
                // release point.
                if (this._inputID == -1 && Input.mousePresent)
                {
                    this._inputUpTime = Time.time;

                    if (uiController.OnSelect(position, Time.time > this._inputDownTime + NO_DRAG_DELAY))
                    {
                        this._isDragging = uiController.OnDrag(position);
                    }
                }
                else
                {
                    // Touch releases do not select here; they clear hover by checking
                    // Vector2.zero.
                    uiController.CheckOverSelectable(Vector2.zero);
                }
            }
        }

        private void PinchHandler(Vector2 position, bool zoomIn)
        {
            this._lastPosition = position;

            this.mobileUI.OnZoom(position, zoomIn);
        }

        private void PinchHandler(Vector2 position1, Vector2 position2, bool zoomIn)
        {
            // The zoom centre is the midpoint of the two fingers: (0,0) and (100,50) give (50,25).
            Vector2 position = (position1 + position2) / 2f;
            this._lastPosition = position;

            this.mobileUI.OnZoom(position, zoomIn);
        }
    }
}
