/*
 * Drives the floating UI over a networked customer: an order bubble whose item slots follow the
 * customer's synced order-id list, a not-served icon, a bad-service bar and drunk particle
 * effects. Awake subscribes to the order list's change events and to the replicated bad-service
 * timer, so visuals update from synced state. Whichever popup was enabled last decides which bar
 * image the timer drives, through currentBadServiceBarImage. DisableAllPopups sets canShowPopups
 * to false, and after that neither popup can be enabled again.
 */
using System.Collections.Generic;
using DG.Tweening;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public partial class CustomerView : NetworkBehaviour
{
    /// <summary>
    /// Replicated bad-service timer; each new value is shown as a fill fraction of
    /// customer.timeUntilBadServiceExit.
    /// </summary>
    public NetworkVariable<float> badServiceTimerValue = new NetworkVariable<float>();
    
    
    [SerializeField] private Transform notServedPopup;
    
    [SerializeField] private Transform orderItemsListPopup;

    [SerializeField] private List<GameObject> drunkParticles = new List<GameObject>();

    [Header("Bad Service Bar")]
    [SerializeField] private SlicedFilledImage orderItemsBadServiceBarImage;
    [SerializeField] private SlicedFilledImage servedBadServiceBarImage;
    
    [Space]
    [SerializeField] private List<OrderPopupItem> orderPopupItems = new List<OrderPopupItem>();
    

    /// <summary>
    /// Null until one of the two popups has been enabled, so timer changes before that are ignored.
    /// </summary>
    private SlicedFilledImage currentBadServiceBarImage;
    
    /// <summary>
    /// Read in Awake from the scene setup; the enable animations grow from 0 back to these values.
    /// </summary>
    private float defaultNotServedPopupScale;
    private float defaultOrderPopupScale;

    /// <summary>
    /// Kept so EnableOrderItemsListPopup can finish a pending hide before checking whether the
    /// popup is still active.
    /// </summary>
    private Tween disableOrderPopupTween;

    private Customer customer;

    private bool canShowPopups = true;

    private void Awake()
    {
        customer = GetComponent<Customer>();
        // Subscribed here and removed in OnNetworkDespawn.
        customer.OrderItemsIds.OnListChanged += UpdateOrderPopup;

        // Only the x component is stored and later applied as a uniform scale.
        defaultOrderPopupScale = orderItemsListPopup.localScale.x;
        defaultNotServedPopupScale = notServedPopup.localScale.x;
        
        badServiceTimerValue.OnValueChanged += OnBadServiceTimerValueChanged;
    }

    public void OnBadServiceTimerValueChanged(float prevValue, float newValue)
    {
        HandleBadServiceTimer(newValue);
    }
    
    public void EnableDrunkParticles()
    {
        foreach (GameObject obj in drunkParticles)
        {
            obj.SetActive(true);
        }
    }

    public void EnableBadServiceBar()
    {
        // Needs a popup to have chosen currentBadServiceBarImage first.
        currentBadServiceBarImage.fillAmount = 1f;
    }
    
    public void DisableAllPopups()
    {
        canShowPopups = false;
        DisableOrderItemsListPopup();
        DisableNotServedIcon();
    }

    /// <summary>
    /// Replays the current order list into popup slots, for a client that joined after the ids were
    /// added and so missed their Add events.
    /// </summary>
    public void UpdateOrderIdsOnClientConnect()
    {
        for (int i = 0; i < customer.OrderItemsIds.Count; i++)
        {
            EnablePopupItem(customer.OrderItemsIds[i]);
        }
    }

    /// <summary>
    /// Add fills a free slot with the new id; Remove and RemoveAt hide the slot whose DishId
    /// matches the removed value. Other event types are ignored.
    /// </summary>
    private void UpdateOrderPopup(NetworkListEvent<ushort> changeEvent)
    {
        if (changeEvent.Type == NetworkListEvent<ushort>.EventType.Add)
        {
            EnablePopupItem(changeEvent.Value);
        }
        else if (changeEvent.Type == NetworkListEvent<ushort>.EventType.Remove || changeEvent.Type == NetworkListEvent<ushort>.EventType.RemoveAt)
        {
            DisablePopupItem(changeEvent.Value);
        }
    }

    private void EnablePopupItem(uint itemDataId)
    {
        // Takes the first slot not yet enabled, so the number of slots limits how many ordered
        // items can be shown.
        OrderPopupItem popupItem = orderPopupItems.Find(x => !x.isEnabled);
        // If the id has no item data, the slot is left untouched.
        if (ItemManager.Instance.GetItemData(itemDataId, out var itemData))
        {
            popupItem.InitializeOrderItem(itemData);
        }
    }

    public void HandleBadServiceTimer(float newValue)
    {
        // Animates over 1.2 s toward newValue / timeUntilBadServiceExit; for example 15 with an
        // exit time of 60 gives a fill of 0.25. SetLink ties the tween to the bar's GameObject.
        if(currentBadServiceBarImage != null)
            DOTween.To(() => currentBadServiceBarImage.fillAmount, v => currentBadServiceBarImage.fillAmount = v,
                newValue / customer.timeUntilBadServiceExit, 1.2f).SetLink(currentBadServiceBarImage.gameObject).SetEase(Ease.Linear);
    }

    public void DisableAllPopupItems()
    {
        for (int i = 0; i < orderPopupItems.Count; i++)
        {
            orderPopupItems[i].DisablePopupItem();
        }
    }
    
    public void EnableOrderItemsListPopup()
    {
        if (!canShowPopups)
        {
            return;
        }
        
        // Completing the hide tween runs its OnComplete, which deactivates the popup. A popup that
        // is mid-hide therefore passes the check below and is shown again with the grow animation.
        disableOrderPopupTween.Complete();
        if (orderItemsListPopup.gameObject.activeSelf)
        {
            return;
        }

        // From(0) snaps the scale to 0 and then grows with overshoot to the stored default.
        orderItemsListPopup.DOScale(defaultOrderPopupScale, .3f).From(0).SetLink(orderItemsListPopup.gameObject).SetEase(Ease.OutBack);
        orderItemsListPopup.gameObject.SetActive(true);
        
        // From here the timer drives the order bar.
        currentBadServiceBarImage = orderItemsBadServiceBarImage;
    }
    
    public void DisablePopupItem(int desiredDishId)
    {
        // Matches by DishId, so when ids repeat only the first matching slot is hidden.
        orderPopupItems.Find(x=> x.DishId == desiredDishId).DisablePopupItem();
    }
    
    public void DisableOrderItemsListPopup()
    {
        // Stored so a later EnableOrderItemsListPopup can finish it early; the object is
        // deactivated only when the shrink ends.
        disableOrderPopupTween = orderItemsListPopup.DOScale(0, .3f).SetLink(orderItemsListPopup.gameObject).SetEase(Ease.InBack)
            .OnComplete(() => orderItemsListPopup.gameObject.SetActive(false));
    }

    public void EnableNotServedIcon()
    {
        if (!canShowPopups)
        {
            return;
        }
        
        notServedPopup.DOScale(defaultNotServedPopupScale, .3f).From(0).SetLink(notServedPopup.gameObject).SetEase(Ease.OutBack);
        notServedPopup.gameObject.SetActive(true);
        // From here the timer drives the served bar instead.
        currentBadServiceBarImage = servedBadServiceBarImage;
    }
    
    public void DisableNotServedIcon()
    {
        notServedPopup.DOScale(0, .3f).SetLink(notServedPopup.gameObject).SetEase(Ease.InBack)
            .OnComplete(() => notServedPopup.gameObject.SetActive(false));
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        
        // Removes the order-list handler added in Awake; the timer handler stays attached.
        customer.OrderItemsIds.OnListChanged -= UpdateOrderPopup;
    }
}
