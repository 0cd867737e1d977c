/*
 * Shows the remaining time of one effect type on its icon, writing 999+ for values above 999.
 */
using UnityEngine;
using TMPro;

public class EffectIconUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI timeText;
    [field: SerializeField]
    public EffectsController.EffectType Type { get; private set; }

    public void Set(int time)
    {
        timeText.text = time.ToString();
        timeText.text = time > 999 ? "999+" : time.ToString();
    }
}
