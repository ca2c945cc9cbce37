using UnityEngine;

/// <summary>
/// Scene component referenced by the PlaySpaceController inspector; no code reads it.
/// </summary>
public class AnimationSpeedOnInput : MonoBehaviour
{
}
