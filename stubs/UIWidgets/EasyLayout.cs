// Stand-in for EasyLayout (shipped with UIWidgets): keeps its alignment setting; no layout is computed.
using UnityEngine;

namespace EasyLayout
{
    public enum HorizontalAligns { Left, Center, Right }

    public class EasyLayout : MonoBehaviour
    {
        public HorizontalAligns RowAlign = HorizontalAligns.Left;
    }
}
