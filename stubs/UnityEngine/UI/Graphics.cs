// Stand-in for UnityEngine.UI's graphics and plain layout components (Graphic, Image, RawImage, Text, Shadow/Outline,
// AspectRatioFitter, ScrollRect): they keep their state; nothing is drawn and no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        public int currentVertCount { get; private set; }
        public void Clear() => currentVertCount = 0;
    }

    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultUI;
        private Material _material;

        public Color color = Color.white;
        public bool raycastTarget = true;

        // A UI object has a RectTransform (Unity's RequireComponent); a plain Transform is swapped for one on first use.
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();

        public static Material defaultGraphicMaterial => _defaultUI ??= new Material((Shader)null) { name = "Default UI Material" };
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => _material != null ? _material : defaultMaterial; set => _material = value; }
        public virtual Material materialForRendering => material;

        public virtual void SetMaterialDirty() { }
        public virtual void SetVerticesDirty() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;

        public void SetNativeSize()
        {
            if (sprite != null)
                rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        private string _text = string.Empty;

        public virtual string text { get => _text; set => _text = value ?? string.Empty; }
        public int fontSize = 14;
    }

    public class Shadow : UIBehaviour
    {
    }

    public class Outline : Shadow
    {
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio = 1f;
    }

    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition = 1f;
    }
}
