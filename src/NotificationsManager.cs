/*
 * Pops up status notifications when the networked cleanliness, reputation and experience values
 * change. Each handler decides whether the change is worth showing, and the shared show path
 * either scales a hidden panel in from zero or updates one that is already visible. Reputation
 * notifications need a minimum drift from the last shown value. Experience notifications shows
 * progress as a percentage and is muted for a cooldown after each hide.
 */
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class NotificationsManager : MonoBehaviour
{
    public static NotificationsManager Instance;
    
    [Header("Cleanliness")]
    [SerializeField]
    private StatusNotification cleanlinessNotification;
    
    [Header("Experience")]
    [SerializeField]
    private StatusNotification experienceNotification;
    [SerializeField]
    private float expNotificationWaitTime;

    [Header("Reputation")]
    [SerializeField]
    private StatusNotification reputationNotification;
    [SerializeField]
    private int repNotificationShowDifference = 15;
    
    private bool canShowExpNotification = true;
    private float currentExpTimerValue;
    private int prevRepNotificationValue;
    private Vector3 targetScale;
    
    private void Awake()
    {
        Instance = this;
        // The cleanliness panel's scale is read here, before any tween has run, and becomes the
        // pop-in target for all three panels.
        targetScale = cleanlinessNotification.transform.localScale;
    }

    private void Start()
    {
        GameStatus.Instance.cleanliness.OnValueChanged += OnCleanlinessChanged;
        GameStatus.Instance.reputation.OnValueChanged += OnReputationChanged;
        GameStatus.Instance.exp.OnValueChanged += OnExperienceChanged;
        // Sets the starting baseline, so reputation must first move repNotificationShowDifference
        // away from its initial value before anything is shown.
        prevRepNotificationValue = GameStatus.Instance.reputation.Value;
    }

    private void FixedUpdate()
    {
        HandleExpNotificationTimer();
    }

    private void OnCleanlinessChanged(byte prevValue, byte newValue)
    {
        // Only rises in cleanliness are announced, and drops stay silent.
        if (newValue > prevValue)
        {
            ShowNotification(cleanlinessNotification, newValue);
        }
    }

    private void OnReputationChanged(byte prevValue, byte newValue)
    {
        // Measures the change against the last shown value, not the previous one. With a baseline
        // of 50 and a difference of 15, values 64 and then 36 stay silent, while 65 shows and
        // moves the baseline to 65.
        if (Mathf.Abs(prevRepNotificationValue - newValue) >= repNotificationShowDifference)
        {
            prevRepNotificationValue = newValue;
            ShowNotification(reputationNotification, newValue);
        }
    }

    private void OnExperienceChanged(uint prevValue, uint newValue)
    {
        var neededLevelExp = GameStatus.Instance.gameStatsConfig.levelExp[(int)GameStatus.Instance.level.Value];
        // The float division avoids integer truncation before scaling, and the cast truncates
        // afterwards. For example, 150 of 600 gives 25.
        var percent = (uint)(newValue / (float)neededLevelExp * 100f);

        ShowExperienceNotification(percent);
    }
    
    private void ShowNotification(StatusNotification notification, byte newValue)
    {
        if (!notification.gameObject.activeSelf)
        {
            // A hidden panel is activated and scaled up from zero. It only receives its value once
            // the pop-in completes.
            notification.transform.DOScale(targetScale, 0.3f).From(0).SetEase(Ease.OutBack).OnComplete(() =>
            {
                notification.ShowStatusNotification(newValue);
            });   
            notification.gameObject.SetActive(true);
        }
        else
        {
            notification.UpdateNotification(newValue);
        }
    }
    
    private void ShowExperienceNotification(uint newValue)
    {
        if (!canShowExpNotification)
        {
            return;
        }
        
        if (!experienceNotification.gameObject.activeSelf)
        {
            experienceNotification.transform.DOScale(targetScale, 0.3f).From(0).SetEase(Ease.OutBack).OnComplete(() =>
            {
                experienceNotification.ShowStatusNotification((int) newValue);
            });
            experienceNotification.gameObject.SetActive(true);
            // Subscribing only when the panel is activated pairs with the unsubscribe in
            // OnExperienceNotificationHide, so each showing registers the handler once.
            experienceNotification.OnNotificationHide += OnExperienceNotificationHide;
        }
        else
        {
            experienceNotification.UpdateNotification((int)newValue);
        }
    }

    private void OnExperienceNotificationHide()
    {
        experienceNotification.OnNotificationHide -= OnExperienceNotificationHide;
        // Blocks experience popups and restarts the count, so the cooldown is measured from the
        // moment the panel hides.
        canShowExpNotification = false;
        currentExpTimerValue = 0f;
    }

    private void HandleExpNotificationTimer()
    {
        currentExpTimerValue += Time.fixedDeltaTime;
        // Runs on every fixed step. With a wait of 5 and a 0.02 step, showing is re-enabled after
        // 250 steps from the last reset.
        if (currentExpTimerValue >= expNotificationWaitTime)
        {
            canShowExpNotification = true;
            currentExpTimerValue = 0f;
        }
    }

    private void OnDestroy()
    {
        GameStatus.Instance.cleanliness.OnValueChanged -= OnCleanlinessChanged;
        GameStatus.Instance.exp.OnValueChanged -= OnExperienceChanged;
        GameStatus.Instance.reputation.OnValueChanged -= OnReputationChanged;
    }
}
