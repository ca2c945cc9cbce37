/*
 * Sets the named layer on a GameObject and on every descendant, recursing depth-first through each
 * child transform.
 */
using UnityEngine;

namespace UI {
    public static class UIUtilities {
        public static void RecursiveApplyLayer(GameObject go, string newLayer) {
            go.layer = LayerMask.NameToLayer(newLayer);
            foreach (Transform child in go.transform) {
                RecursiveApplyLayer(child.gameObject, newLayer);
            }
        }
    }
}
