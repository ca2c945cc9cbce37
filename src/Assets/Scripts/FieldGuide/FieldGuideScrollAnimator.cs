using UnityEngine;

namespace Zalrevia.FieldGuide
{
    public class FieldGuideScrollAnimator : MonoBehaviour
    {
        public FieldGuideScroll ScrollParent;

        public void OnScrollOpenSFX()
        {
            ScrollParent.OnScrollOpenSFX();
        }

        public void OnScrollCloseSFX()
        {
            ScrollParent.OnScrollCloseSFX();
        }
    }
}
