// Stand-in for Input.Touches (IT_Gesture): the gesture events; whoever reads the input (the host) raises them.
using UnityEngine;

public class DragInfo
{
    public Vector2 pos;

    public DragInfo(Vector2 pos) => this.pos = pos;
}

// magnitude: how far the fingers moved apart (negative when they close in); pos1, pos2: the two fingers.
public class PinchInfo
{
    public float magnitude;
    public Vector2 pos1;
    public Vector2 pos2;

    public PinchInfo(float magnitude, Vector2 pos1, Vector2 pos2)
    {
        this.magnitude = magnitude;
        this.pos1 = pos1;
        this.pos2 = pos2;
    }
}

public static class IT_Gesture
{
    public delegate void MouseHandler(Vector2 pos);
    public delegate void TouchHandler(Touch touch);
    public delegate void DraggingHandler(DragInfo dragInfo);
    public delegate void PinchHandler(PinchInfo pinchInfo);

    public static event MouseHandler onMouse1DownE, onMouse1UpE, onMouse2DownE, onMouse2UpE;
    public static event TouchHandler onTouchDownE, onTouchUpE;
    public static event DraggingHandler onDraggingStartE, onDraggingE;
    public static event PinchHandler onPinchE;

    public static void Mouse1Down(Vector2 pos) => onMouse1DownE?.Invoke(pos);
    public static void Mouse1Up(Vector2 pos) => onMouse1UpE?.Invoke(pos);
    public static void Mouse2Down(Vector2 pos) => onMouse2DownE?.Invoke(pos);
    public static void Mouse2Up(Vector2 pos) => onMouse2UpE?.Invoke(pos);
    public static void TouchDown(Touch touch) => onTouchDownE?.Invoke(touch);
    public static void TouchUp(Touch touch) => onTouchUpE?.Invoke(touch);
    public static void DraggingStart(DragInfo dragInfo) => onDraggingStartE?.Invoke(dragInfo);
    public static void Dragging(DragInfo dragInfo) => onDraggingE?.Invoke(dragInfo);
    public static void Pinch(PinchInfo pinchInfo) => onPinchE?.Invoke(pinchInfo);
}
