/*
 * Forwards the open and close sound calls to the FieldGuideScroll assigned in ScrollParent, which
 * must be set first.
 */
using UnityEngine;

namespace Evo.FieldGuide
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
