/*
 * Drives the local dish-washing minigame. A sponge follows the mouse, or a virtual cursor moved by
 * the gamepad, over the current dish. When the dish's DirtClean reports clean, the dish is dipped
 * in water, shrunk away and reported to the Dishwasher through WashDishServerRpc. The next dirty
 * item id then comes from the Dishwasher; with none left or no water, MGCancel ends the minigame.
 * OnMinigameStart enables the component and builds the scene, and OnMinigameEnd disables it and
 * tweens the dish and sponge away.
 */
using DG.Tweening;
using UnityEngine;

public class DishwasherMG : MonoBehaviour
{
    [SerializeField] private GameObject spongePrefab;

    [SerializeField] private Transform spawnPlace, centerPlace, waterPlace, endPlace;

    [SerializeField] private Dishwasher dishWasher;

    [SerializeField] private GameObject washParticles;

    [SerializeField] private LayerMask dishMask;

    [SerializeField] private CanvasGroup canvasGroup;

    [SerializeField] private System.Collections.Generic.List<GameObject> dirtyDishPrefabs = new();

    private DirtClean dishComponent;

    private GameObject sponge;

    private Camera dishWasherCamera;

    private GameObject lastDishItem;

    private ushort lastDishItemDataId;

    private Vector3 defaultSpongeVectorUp;

    private int arrayDishIndex;

    private Vector3 mousePos;

    private float _afkTimer;

    private bool _isAfk;

    /// <summary>
    /// The component starts disabled, so Update runs only between OnMinigameStart and
    /// OnMinigameEnd.
    /// </summary>
    private void Awake() => enabled = false;

    private void Update()
    {
        UpdateSpongeTransform();

        // Idle means the dish is cleanable and neither the left mouse button nor the use input is
        // held. After 5 idle seconds the CanvasGroup fades in. The timer resets only when leaving
        // that state, so idle time from separate short pauses adds up.
        if (dishComponent.canClean && !Input.GetMouseButton(0) && !PlayerInput.Instance.GetUseInput()) 
        {
            _afkTimer += Time.deltaTime;

            if (!_isAfk && _afkTimer >= 5f) 
            {
                OnAfk(true);
                _isAfk = true;
            }
        }
        else if (_isAfk)
        {
            OnAfk(false);
            _isAfk = false;
            _afkTimer = 0;
        }
    }

    public void OnMinigameStart(ushort dirtyDishId)
    {
        this.enabled = true;
        Cursor.visible = false;
        washParticles.SetActive(true);

        // With a gamepad, the virtual cursor starts at screen center; with a mouse, it starts at
        // the real pointer.
        mousePos = PlayerInput.Instance.isGamepadActive ? new Vector3(Screen.width / 2, Screen.height / 2, 0) : Input.mousePosition;

        // The camera must be set before SpawnSponge, which converts the cursor position through
        // it.
        InitializeCamera();
        SpawnSponge();
        SpawnDirtyDish(dirtyDishId);

        _isAfk = false;
        _afkTimer = 0;
    }

    public void OnMinigameEnd()
    {
        this.enabled = false;
        washParticles.SetActive(false);
        DestroyLastDish();
        DestroySponge();
    }

    private void OnDishClean()
    {
        // An id of 0 means no dirty dish is left. With none left or no water, the minigame is
        // cancelled instead of spawning another dish.
        ushort dirtyDishId = dishWasher.GetFirstDirtyDishItemDataId();
        if (dirtyDishId != 0 && dishWasher.GetWaterLevel() > 0)
        {
            SpawnDirtyDish(dirtyDishId);
        }
        else
        {
            dishWasher.MGCancel();
        }
    }

    private void SpawnSponge()
    {
        sponge = Instantiate(spongePrefab, dishWasherCamera.ScreenToWorldPoint(mousePos), Quaternion.LookRotation(transform.forward, transform.up));
    }

    private void SpawnDirtyDish(ushort dishItemDataId)
    {
        // Only item ids 103, 105 and 107 map to prefab slots 0, 1 and 2. Any other id leaves −1,
        // and the list indexer then throws ArgumentOutOfRangeException.
        arrayDishIndex = -1;
        if (dishItemDataId == 103) arrayDishIndex = 0;
        if (dishItemDataId == 105) arrayDishIndex = 1;
        if (dishItemDataId == 107) arrayDishIndex = 2;

        lastDishItemDataId = dishItemDataId;

        Destroy(lastDishItem);

        lastDishItem = Instantiate(dirtyDishPrefabs[arrayDishIndex], spawnPlace.position, Quaternion.LookRotation(transform.forward, transform.up));

        dishComponent = lastDishItem.GetComponent<DirtClean>();
        // On clean, the animation handler runs before the server report. PlayWashAndSwipeAnim
        // removes both handlers again.
        dishComponent.onClean += PlayWashAndSwipeAnim;
        dishComponent.onClean += HandleInventoryItems;

        MoveDishToCenter();
    }

    private void HandleInventoryItems() => dishWasher.WashDishServerRpc(lastDishItemDataId);

    private void MoveDishToCenter()
    {
        lastDishItem.transform.position = centerPlace.position;
        
        // появление блюда
        lastDishItem.transform.DOScale(1, 0.4f).From(0).SetEase(Ease.OutBack).SetLink(lastDishItem);

        // обработка ротации блюда
        if (arrayDishIndex > 0) 
        {
            // Dishes in slots 1 and 2 turn to this object's rotation plus 90° around X. Slot 0
            // keeps its spawn orientation.
            Vector3 rot = transform.rotation.eulerAngles;
            rot.x += 90;

            lastDishItem.transform.DOLocalRotate(rot, 0.4f).SetLink(lastDishItem);
        }
    }

    public void PlayWashAndSwipeAnim()
    {
        Sequence seq = DOTween.Sequence();

        // A two-loop yoyo moves the dish to the water and back, 0.5 s each way. A 0.4 s shrink
        // then calls OnDishClean.
        seq.Append(lastDishItem.transform.DOMove(waterPlace.position, 0.5f, false).SetEase(Ease.InOutBack).SetLoops(2, LoopType.Yoyo));
        seq.Append(lastDishItem.transform.DOScale(0, 0.4f).SetEase(Ease.InBack).OnComplete(() => OnDishClean()));
        StartCoroutine(PlayDipSoundEvents());
        dishComponent.SetCleanMaterial();

        // Unsubscribing stops later onClean events from this dish from replaying the animation or
        // reporting the wash again.
        dishComponent.onClean -= PlayWashAndSwipeAnim;
        dishComponent.onClean -= HandleInventoryItems;
    }

    System.Collections.IEnumerator PlayDipSoundEvents()
    {
        SoundManager.Instance.Play(SoundEvent.DishwasherDishIn);
        yield return new WaitForSeconds(0.5f); // задержка равная длительности анимации
        // The out sound plays 0.5 s after the in sound, as the dish starts back up.
        SoundManager.Instance.Play(SoundEvent.DishwasherDishOut);
    }

    private void DestroyLastDish()
    {
        if (lastDishItem != null)
        {
            lastDishItem.transform.DOScale(0, 0.3f).SetLink(lastDishItem.gameObject).SetEase(Ease.InBack).OnComplete(() => Destroy(lastDishItem));
        }
    }

    private void DestroySponge()
    {
        if (sponge != null)
        {
            sponge.transform.DOScale(0, 0.3f).SetLink(sponge.gameObject).SetEase(Ease.InBack).OnComplete(() => Destroy(sponge));
        }
    }

    private void UpdateSpongeTransform()
    {
        if (sponge == null)
        {
            return;
        }

        // расчет позиции губки
        if (PlayerInput.Instance.isGamepadActive) //для геймпада
        {
            var move = new Vector3(Input.GetAxis("LeftHorizontal"), Input.GetAxis("LeftVertical"), 0f);

            // The stick moves the virtual cursor at up to 600 pixels per second, clamped to the
            // screen bounds.
            mousePos += move * 600 * Time.deltaTime;

            if (mousePos.x < 0) mousePos.x = 0;
            if (mousePos.x > Screen.width) mousePos.x = Screen.width;
            if (mousePos.y < 0) mousePos.y = 0;
            if (mousePos.y > Screen.height) mousePos.y = Screen.height;
        }
        else 
        {
            mousePos = Input.mousePosition;
        }

        // A depth just past the near clip plane makes ScreenToWorldPoint place the sponge slightly
        // in front of the camera.
        mousePos.z = dishWasherCamera.nearClipPlane + 0.64f;

        dishComponent.mousePos = mousePos;

        // On a dishMask hit within 15 units, the sponge sits on the hit point and turns to face
        // into the surface. Otherwise it floats at the cursor facing against this object's
        // forward, and that turn starts only when the sponge is not already aligned.
        if(Physics.Raycast (dishWasherCamera.ScreenPointToRay(mousePos), out RaycastHit hit, 15, dishMask))
        {
            DOTween.To(() => sponge.transform.forward, x => sponge.transform.forward = x, -hit.normal, 0.3f).SetLink(sponge.gameObject);

            sponge.transform.position = hit.point;
        }
        else
        {
            if (sponge.transform.forward != -transform.forward)
            {
                DOTween.To(() => sponge.transform.forward, x => sponge.transform.forward = x, -transform.forward, 0.3f).SetLink(sponge.gameObject);
            }

            sponge.transform.position = dishWasherCamera.ScreenToWorldPoint(mousePos);
        }
    }

    private void InitializeCamera()
    {
        if(dishWasherCamera == null)
        {
            // The player's main camera is looked up once and reused on later starts.
            dishWasherCamera = PlayerMovement.Instance.mainCamera;
        }
    }

    private void OnAfk(bool v) 
    {
        DOVirtual.Float(canvasGroup.alpha, v ? 1 : 0, 1f, (value) => canvasGroup.alpha = value);
    }
}
