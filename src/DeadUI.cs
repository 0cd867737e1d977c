/*
 * Runs the death screen. A timer bar fills over waitTime seconds before the respawn button, which
 * costs a tenth of the player's money, becomes usable. A revive option appears when the player
 * holds a revive item. _state carries progress across disable and enable, so hiding and reshowing
 * the screen does not restart the timer, and Respawn or Revive reset it for the next death.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;

public class DeadUI : MonoBehaviour
{
    public float waitTime = 5f;

    [SerializeField]
    private Button respawnButton;
    [SerializeField]
    private Image timerFillImage;
    [SerializeField]
    private TextMeshProUGUI buttonText;
    [SerializeField]
    private Image gpButtonImage;
    [SerializeField]
    private TextMeshProUGUI gpButtonText;
    [SerializeField]
    private Button reviveButton;
    [SerializeField]
    private GameObject reviveGamepadHint;

    private float _deathTime;
    private float _cooldown;
    private ulong _moneyPenalty;
    private bool _canRespawn;
    private bool _canRevive;
    private byte _state; // SetActive(true) = 0, WaitCooldown=1

    private void OnEnable()
    {
        // A fresh death records the time, empties the bar and fixes the penalty now, so later
        // money changes do not alter it.
        if (_state == 0)
        {
            respawnButton.interactable = false;
            _canRespawn = false;
            gpButtonImage.color = new Color(1f, 1f, 1f, .5f);
            gpButtonText.color = new Color(1f, 1f, 1f, .5f);

            _deathTime = Time.time;
            timerFillImage.rectTransform.sizeDelta = new Vector2(0f, 40f);
            // The penalty is 10% of money, truncated by the cast: 257 money gives 25.
            _moneyPenalty = (ulong) ((float) GameStatus.Instance.money.Value * .1f);
            LocalizedString respawnButtonText = new LocalizedString("UI", "DeadScreenRespawnButton");
            // The penalty is passed as the format argument of the localized respawn label.
            respawnButtonText.Arguments = new object[] {_moneyPenalty};
            buttonText.text = respawnButtonText.GetLocalizedString();
            gpButtonText.text = respawnButtonText.GetLocalizedString();

            _state = 1;
            StartCoroutine(CooldownC());
        } else if (_state == 1) {
            // Coroutines stop when the object is deactivated, so on re-enable the elapsed time is
            // recomputed. The countdown then either resumes or finishes at once.
            _cooldown = Time.time - _deathTime;
            if (_cooldown < waitTime) {
                StartCoroutine(CooldownC());
            } else {
                timerFillImage.rectTransform.sizeDelta = new Vector2(300f, 40f);
                respawnButton.interactable = true;
                _canRespawn = true;
                gpButtonImage.color = Color.white;
                gpButtonText.color = Color.white;
                EventSystem.current.SetSelectedGameObject(respawnButton.gameObject);

                _state = 2;
            }
        } else if (_state == 2) {
            // In the ready state, showing the screen again restores the full bar, the enabled
            // button and the full-color gamepad hint.
            timerFillImage.rectTransform.sizeDelta = new Vector2(300f, 40f);
            respawnButton.interactable = true;
            _canRespawn = true;
            gpButtonImage.color = Color.white;
            gpButtonText.color = Color.white;
            EventSystem.current.SetSelectedGameObject(respawnButton.gameObject);
        }

        // Revive is offered whenever at least one revive item is held. The clickable button is
        // shown without a gamepad, and only the hint with one.
        _canRevive = PlayerInventory.Instance.inventory.GetItemAmount(ItemManager.Instance.reviveItemData.id) != 0;
        reviveButton.gameObject.SetActive(_canRevive && !Master.Instance.isGamepadActive);
        reviveGamepadHint.SetActive(_canRevive && Master.Instance.isGamepadActive);
    }

    private void Update()
    {
        // Gamepad A and X act only when gamepad input is not disabled in settings and the matching
        // action is currently allowed.
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && _canRespawn && Input.GetButtonDown("A"))
        {
            Respawn();
        }
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && _canRevive && Input.GetButtonDown("X"))
        {
            Revive();
        }
    }

    private IEnumerator CooldownC()
    {
        _cooldown = Time.time - _deathTime;
        while (_cooldown < waitTime) {
            // The bar width grows linearly toward 300: with waitTime 5 and 2 seconds elapsed it is
            // 120.
            timerFillImage.rectTransform.sizeDelta = new Vector2(300f * _cooldown / waitTime, 40f);
            yield return null;
            _cooldown = Time.time - _deathTime;
        }
        respawnButton.interactable = true;
        _canRespawn = true;
        gpButtonImage.color = Color.white;
        gpButtonText.color = Color.white;
        EventSystem.current.SetSelectedGameObject(respawnButton.gameObject);

        _state = 2;
    }

    public void Respawn()
    {
        // Both requests go to the server, and the money removed is the same amount shown on the
        // button.
        PlayerManager.Instance.RespawnServerRpc();
        GameStatus.Instance.RemoveMoneyServerRpc(_moneyPenalty);
        // Resetting _state makes the next enable start a new countdown.
        _state = 0;

        SoundManager.Instance.Play(SoundEvent.UI_SELECT);
    }

    public void Revive()
    {
        // Unlike Respawn, reviving sends no money removal.
        PlayerManager.Instance.ReviveServerRpc();
        _state = 0;

        SoundManager.Instance.Play(SoundEvent.UI_SELECT);
    }
}
