// Stand-in for the asset-store script SlicedFilledImage (a sliced Image that can also be filled): a graphic
// holding its sprite and fill amount; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

public partial class SlicedFilledImage : MaskableGraphic {
    [SerializeField] Sprite m_Sprite;
    [SerializeField] float m_FillAmount = 1f;

    public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
}
