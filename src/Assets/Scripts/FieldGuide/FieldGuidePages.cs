/*
 * Holds the Inspector-assigned data for one field guide page: its menu name, tab image and left
 * and right page rects, along with the manager it belongs to.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Evo.FieldGuide
{
    [Serializable]
    public class FieldGuidePageData
    {
        public string MenuName;
        public Image PageTab;
        public RectTransform RightPage;
        public RectTransform LeftPage;
    }

    public class FieldGuidePages : MonoBehaviour
    {
        public FieldGuideManager FieldGuideManager;

        public FieldGuidePageData PageData;
    }
}
