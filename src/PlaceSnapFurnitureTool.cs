/*
 * Lets the local player put a furniture item onto predefined furniture places. The first child is
 * a preview that Start detaches into the world. Each physics step raycasts from the screen centre,
 * snaps the preview to the aimed place's sub place for placeType and allows placement, after which
 * trigger contacts on the tool or on the preview (forwarded through OutTrigger and the
 * IParentTrigger methods) can veto it. Update sends the place request to the server on fire or
 * use. Placeholders for placeType are shown while the tool is enabled.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlaceSnapFurnitureTool : FurnitureTool, IParentTrigger
{
    public FurniturePlaceType placeType;
    private Material _prvMat;
    private bool _canPlace;
    private GameObject _prvObject;
    private bool _isPrvObjectDetached;
    private Vector3 _prvUp;

    private FurniturePlace _place;
    private int _lastPlaceInstanceId;
    private bool _showOnPlace;
    private LayerMask _furniturePlaceLM;
    private bool _isStarted;

    void Awake()
    {
        _furniturePlaceLM = LayerMask.GetMask("FurniturePlace");
        // A private copy of the preview material, so tinting it good or bad leaves the manager's
        // material unchanged.
        _prvMat = new Material(FurnitureManager.Instance.previewMaterial);
        _prvObject = transform.GetChild(0).gameObject;
        _prvObject.SetActive(false);
        foreach (MeshRenderer mr in _prvObject.GetComponentsInChildren<MeshRenderer>())
        {
            mr.material = _prvMat;
        }
        _prvMat.color = FurnitureManager.Instance.colorGood;
    }

    void Start()
    {
        // Unparented so the preview stays where it was snapped instead of moving with this tool's
        // transform.
        _prvObject.transform.SetParent(null);
        if (_prvObject.TryGetComponent<OutTrigger>(out OutTrigger ot))
        {
            ot.SetParentTrigger(this);
        }
        FurnitureManager.Instance.EnableFurniturePlaceholders(placeType);
        // Marks the preview as no longer a child, which OnEnable and OnDestroy rely on.
        _isPrvObjectDetached = true;
    }
    void OnDestroy()
    {
        // Before Start the preview is still a child and is destroyed with this object, so it is
        // only destroyed separately once detached.
        if (_isPrvObjectDetached && _prvObject != null)
        {
            Destroy(_prvObject);
        }
    }

    void FixedUpdate()
    {
        _showOnPlace = false;
        if (Physics.Raycast(PlayerMovement.Instance.mainCamera.ViewportPointToRay(Vector3.one * 0.5f), out RaycastHit hit, rayDist, FurnitureManager.Instance.raycastLM))
        {
            // Tests the hit object's layer bit against the mask; layer 8, for example, is checked
            // as bit value 256.
            if ((_furniturePlaceLM.value & (1 << hit.collider.gameObject.layer)) != 0)
            {
                int instanceId = hit.collider.gameObject.GetInstanceID();
                // The parent lookup and snap run only when a different collider is aimed at;
                // aiming at the same one keeps the cached place and preview pose.
                if (_lastPlaceInstanceId != instanceId)
                {
                    if (Utils.TryGetComponentInParent<FurniturePlace>(hit.collider, out FurniturePlace place, 1))
                    {
                        _lastPlaceInstanceId = instanceId;
                        _place = place;
                        if (place.TryGetSubPlace(placeType, out Transform subPlace))
                        {
                            _prvObject.transform.position = subPlace.position;
                            _prvObject.transform.rotation = subPlace.rotation;
                        }
                    }
                }
                // Set true here every step; Unity runs trigger callbacks after FixedUpdate in the
                // same physics step, so OnTriggerStay and OnChildTriggerStay can still clear it
                // when something solid overlaps.
                _canPlace = true;
                _prvObject.SetActive(true);
                _showOnPlace = true;
            }
            else
            {
                _canPlace = false;
                _prvObject.SetActive(false);
            }
        }
        else
        {
            _canPlace = false;
            _prvObject.SetActive(false);
        }
        _prvMat.color = _canPlace ? FurnitureManager.Instance.colorGood : FurnitureManager.Instance.colorBad;
    }

    void Update()
    {
        if (_canPlace)
        {
            if (PlayerInput.Instance.GetFireInputDown() || PlayerInput.Instance.GetUseInputDown())
            {
                // Sends the item and place ids; the preview hides at once and the set sound plays
                // locally at the place.
                FurnitureManager.Instance.PlaceFurnitureServerRpc(item.id, _place.id);
                _prvObject.SetActive(false);
                SoundManager.Instance.Play(SoundEvent.FurnitureSet, _place.transform.position);
            }
        }
    }

    void OnEnable()
    {
        // Start enables the placeholders the first time, so this only re-enables them on later
        // enables.
        if (_isPrvObjectDetached)
        {
            FurnitureManager.Instance.EnableFurniturePlaceholders(placeType);
        }
    }

    void OnDisable()
    {
        FurnitureManager.Instance.DisableFurniturePlaceholders(placeType);
        _prvObject.SetActive(false);
    }

    void OnTriggerStay(Collider other)
    {
        if (other.isTrigger)
        {
            return;
        }
        // Overlap with any non-trigger collider tints the preview bad and blocks placement until
        // the next FixedUpdate sets the flag again.
        _prvMat.color = FurnitureManager.Instance.colorBad;
        _canPlace = false;
    }

    public void OnChildTriggerEnter(Collider child, Collider other)
    {
        return;
    }

    public void OnChildTriggerExit(Collider child, Collider other)
    {
        return;
    }

    public void OnChildTriggerStay(Collider child, Collider other)
    {
        if (other.isTrigger)
        {
            return;
        }
        // Same rule as OnTriggerStay, for contacts reported by the detached preview's OutTrigger.
        _prvMat.color = FurnitureManager.Instance.colorBad;
        _canPlace = false;
    }
}
