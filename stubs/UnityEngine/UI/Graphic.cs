// Stand-in for the engine's UI graphics (UnityEngine.UI Graphic, MaskableGraphic, Image, Text, RectMask2D): state kept, nothing drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material defaultGraphicMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] private Vector4 m_RaycastPadding;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        /// <summary>Insets of the hit area (left, bottom, right, top); negative values enlarge it.</summary>
        public Vector4 raycastPadding
        {
            get => m_RaycastPadding;
            set => m_RaycastPadding = value;
        }

        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultGraphicMaterial ??= (Material)Placeholders.Make(typeof(Material));
            set => m_Material = value;
        }

        public virtual Material materialForRendering => material;

        /// <summary>
        /// Null here; Unity's base graphic returns the built-in white texture.
        /// </summary>
        public virtual Texture mainTexture => null;

        public RectTransform rectTransform => transform as RectTransform;

        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public bool preserveAspect
        {
            get => m_PreserveAspect;
            set => m_PreserveAspect = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public override Texture mainTexture => m_Sprite != null ? m_Sprite.texture : null;

        public virtual float minWidth => 0f;
        public virtual float minHeight => 0f;
        public virtual float preferredWidth => m_Sprite != null ? m_Sprite.rect.width : 0f;
        public virtual float preferredHeight => m_Sprite != null ? m_Sprite.rect.height : 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float flexibleHeight => -1f;

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public override void SetNativeSize()
        {
            var rt = rectTransform;
            if (m_Sprite == null || rt == null) return;
            rt.anchorMax = rt.anchorMin;
            // The rect gets the sprite's raw pixel size. Unity divides by the sprite's pixels per
            // unit, scaled by the canvas reference, so sizes differ when that ratio is not 1.
            rt.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }
}
