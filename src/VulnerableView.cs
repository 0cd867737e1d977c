/*
 * Draws a health bar for a Vulnerable found in the parents. Start records the fill's full size,
 * subscribes to hp and invincibility changes, and hides the bar. After that the bar shows only
 * while the unit is damaged and not invincible. The whole object is switched off when hp reaches
 * zero.
 */
using UnityEngine;

public class VulnerableView : MonoBehaviour
{
    /// <summary>
    /// Set only after Start subscribes, so OnDestroy unsubscribes only handlers that were hooked.
    /// </summary>
    bool _initialized;
    Vulnerable _vulnerable;
    [SerializeField] UnityEngine.UI.Image fillImage;
    Vector2 _initSize;
    GameObject _view;

    void Start()
    {
        if (!gameObject.activeInHierarchy)
            return;

        _vulnerable = GetComponentInParent<Vulnerable>();

        _initSize = fillImage.rectTransform.sizeDelta;
        _view = transform.GetChild(0).gameObject;

        fillImage.rectTransform.sizeDelta = new Vector2(0, _initSize.y);
        _vulnerable.hp.OnValueChanged += OnHpChanged;
        // Sizes the fill for the current hp. The SetActive(false) below still keeps the bar hidden
        // until the next change.
        OnHpChanged(_vulnerable.hp.Value, _vulnerable.hp.Value);

        _vulnerable.invinsible.OnValueChanged += OnInvincible;

        _view.SetActive(false);
        _initialized = true;
    }

    void OnDestroy()
    {
        if (!_initialized)
            return;

        _vulnerable.hp.OnValueChanged -= OnHpChanged;
        _vulnerable.invinsible.OnValueChanged -= OnInvincible;
    }

    void OnHpChanged(ushort previousvalue, ushort newvalue)
    {
        if (newvalue > 0)
        {
            // Width scales with hp: 30 of 120 on a 200-wide bar gives 50.
            fillImage.rectTransform.sizeDelta = new Vector2(newvalue*_initSize.x/_vulnerable.hpMax.Value, _initSize.y);
            _view.SetActive(newvalue < _vulnerable.hpMax.Value);
        }
        else 
        {
            gameObject.SetActive(false);
        }
    }

    void OnInvincible(bool previousvalue, bool newvalue)
    {
        // The bar is hidden while the unit is invincible and reappears afterward only if the unit
        // is damaged.
        _view.SetActive(!newvalue && _vulnerable.hp.Value < _vulnerable.hpMax.Value);
    }

}
