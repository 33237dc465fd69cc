// Stand-in for the Unity engine: UI graphics (Graphic, Text, Image, RawImage, masks and effects) holding their values, drawing nothing.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public static Material defaultGraphicMaterial { get { return new Material((Shader)null); } }
        public virtual Color color { get { return m_Color; } set { m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Texture mainTexture { get { return null; } }
        public int depth { get { return -1; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public CanvasRenderer canvasRenderer { get { CanvasRenderer r = GetComponent<CanvasRenderer>(); return r != null ? r : gameObject.AddComponent<CanvasRenderer>(); } }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic

    {
    }

    [Serializable]
    public class FontData
    {
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool richText = true;
        public float lineSpacing = 1f;
        public static FontData defaultFontData { get { return new FontData(); } }
    }

    public sealed class TextGenerator

    {
        public int characterCountVisible { get; set; }
        public int characterCount { get; set; }
        public IList<UICharInfo> characters { get { return new List<UICharInfo>(); } }
        public IList<UILineInfo> lines { get { return new List<UILineInfo>(); } }
        public float GetPreferredWidth(string str, TextGenerationSettings settings) { return (str ?? "").Length * settings.fontSize * 0.5f; }
        public bool Populate(string str, TextGenerationSettings settings) { characterCount = characterCountVisible = (str ?? "").Length; return true; }
    }
    public struct UICharInfo { }
    public struct UILineInfo { public int height; public float leading; }
    public struct TextGenerationSettings
    {
        public Font font; public Color color; public int fontSize; public float lineSpacing; public bool richText; public float scaleFactor;
        public FontStyle fontStyle; public TextAnchor textAnchor; public Vector2 generationExtents; public Vector2 pivot;     }

    public class Text : MaskableGraphic

    {
        [SerializeField] FontData m_FontData = FontData.defaultFontData;
        [SerializeField] protected string m_Text = "";
        [NonSerialized] TextGenerator m_Generator;

        protected Text() { }

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; SetVerticesDirty(); } }
        public Font font { get { return m_FontData.font; } set { m_FontData.font = value; } }
        public int fontSize { get { return m_FontData.fontSize; } set { m_FontData.fontSize = value; } }
        public FontStyle fontStyle { get { return m_FontData.fontStyle; } set { m_FontData.fontStyle = value; } }
        public TextAnchor alignment { get { return m_FontData.alignment; } set { m_FontData.alignment = value; } }
        public bool supportRichText { get { return m_FontData.richText; } set { m_FontData.richText = value; } }
        public float lineSpacing { get { return m_FontData.lineSpacing; } set { m_FontData.lineSpacing = value; } }
        public override Texture mainTexture { get { return font != null && font.material != null ? font.material.mainTexture : null; } }
        public TextGenerator cachedTextGenerator { get { if (m_Generator == null) m_Generator = new TextGenerator(); m_Generator.Populate(m_Text, GetGenerationSettings(Vector2.zero)); return m_Generator; } }
        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings { font = font, fontSize = fontSize, color = color, lineSpacing = lineSpacing, richText = supportRichText, fontStyle = fontStyle, textAnchor = alignment, generationExtents = extents };
        }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return cachedTextGenerator.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)); } }
        public virtual float minHeight { get { return 0f; } }
        public override string ToString() { return m_Text; }
    }

    public class Image : MaskableGraphic

    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type;
        [SerializeField] float m_FillAmount = 1f;

        protected Image() { }

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
        public Type type { get { return m_Type; } set { m_Type = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }
        public override void SetNativeSize()
        {
            Sprite s = overrideSprite;
            if (s != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return overrideSprite != null ? overrideSprite.rect.width : 0f; } }
        public virtual float minHeight { get { return 0f; } }
    }

    public class RawImage : MaskableGraphic

    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        protected RawImage() { }
        public Texture texture { get { return m_Texture; } set { m_Texture = value; SetMaterialDirty(); } }
        public override Texture mainTexture { get { return m_Texture; } }
        public override void SetNativeSize() { if (m_Texture != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height); }
    }
}

namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        [SerializeField] Color m_Color = Color.white;
        public Color GetColor() { return m_Color; }
        public void SetColor(Color color) { m_Color = color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public void Clear() { }
        public void SetMaterial(Material material, int index) { }
        public void SetMaterial(Material material, Texture texture) { }
        public void SetTexture(Texture texture) { }
    }
}
