// Stand-in for Blend Modes (BlendModes): the effect component can be switched on and off; nothing is drawn.
using UnityEngine;

namespace BlendModes
{
    public class BlendModeEffect : MonoBehaviour
    {
    }
}
