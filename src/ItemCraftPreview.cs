using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// World-space panel over a device: the item it makes (icon, name, amount), the progress bar, and
/// the broken and paused marks.
/// </summary>
public class ItemCraftPreview : MonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private TextMeshProUGUI _amount;
    [SerializeField] private Image _progressBar;
    [SerializeField] private Image _brokenIcon;
    [SerializeField] private Image _pausedIcon;

    public void Set(Sprite icon, string name, string amount)
    {
        _icon.sprite = icon;
        _name.text = name;
        _amount.text = amount;
    }

    /// <summary>
    /// Progress from 0 to 1.
    /// </summary>
    public void SetProgress(float progress)
    {
        _progressBar.fillAmount = progress;
    }

    public void SetBroken(bool broken)
    {
        _brokenIcon.gameObject.SetActive(broken);
    }

    public void SetPaused(bool paused)
    {
        _pausedIcon.gameObject.SetActive(paused);
    }
}
