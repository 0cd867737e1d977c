/*
 * Shows a popup of the items unlocked by a new tavern level. A level rise starts Anim, which fills
 * up to five slots, plays Show and the wing tween, and waits 7 seconds. It then plays Hide and
 * switches the container off 2 seconds later.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Localization.Settings;

public class TavernLevelPopup : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI[] popupNames;
    [SerializeField] Image[] popupImages;
    [SerializeField] Transform container;
    [SerializeField] Transform leftWing;
    [SerializeField] Transform rightWing;

    Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void Start()
    {
        GameStatus.Instance.level.OnValueChanged += OnTavernLevelChanged;
    }

    void OnDestroy()
    {
        GameStatus.Instance.level.OnValueChanged -= OnTavernLevelChanged;
    }

    void OnTavernLevelChanged(byte prevValue, byte newvalue)
    {
        // Only rises that have an entry in levelItems start a popup, and never while the container
        // is still active. For example, going from level 1 to 2 reads levelItems[2].
        if (newvalue > prevValue && newvalue < GameStatus.Instance.gameStatsConfig.levelItems.Length && !container.gameObject.activeSelf)
        {
            StartCoroutine(Anim(GameStatus.Instance.gameStatsConfig.levelItems, newvalue));

        }
    }

    IEnumerator Anim(GameStatsConfig.ItemDataArray[] levels, int level)
    {
        if (levels[level] == null)
            yield return null;

        // Five slots are filled, so popupNames and popupImages need at least five entries. Slots
        // past the level's item count are hidden by deactivating the image's parent.
        for (int i = 0; i < 5; i++)
        {
            if (i < levels[level].itemData.Length)
            {
                var localized = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", levels[level].itemData[i].name);
                popupNames[i].text = localized;
                popupImages[i].sprite = levels[level].itemData[i].icon;
            }
            popupImages[i].transform.parent.gameObject.SetActive(levels[level].itemData.Length > i);
        }

        container.gameObject.SetActive(true);
        animator.Play("Show");
        PlayWingsAnimation();

        yield return new WaitForSeconds(7);

        animator.Play("Hide");

        yield return new WaitForSeconds(2);

        // Switching the container off here also allows the next popup to start.
        container.gameObject.SetActive(false);
    }

    void PlayWingsAnimation()
    {
        // Each wing starts tilted 30 degrees and springs back over 4 seconds. SetLink kills the
        // tweens if this object is destroyed.
        leftWing.localRotation  = Quaternion.Euler(0, 0, -30);
        leftWing.DOLocalRotate(new Vector3(0,0,0), 4f).SetEase(Ease.OutElastic).SetLink(gameObject);
        rightWing.localRotation  = Quaternion.Euler(0, 0, 30);
        rightWing.DOLocalRotate(new Vector3(0,0,0), 4f).SetEase(Ease.OutElastic).SetLink(gameObject);
    }
}
