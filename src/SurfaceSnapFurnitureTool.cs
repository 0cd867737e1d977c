/*
 * Lets the local player place a furniture item freely on surfaces in _surfaceLM. Each physics step
 * raycasts from the screen centre, or, when that misses and _groundProjection is set, straight
 * down in front of the player, to find a target point lifted along the surface normal. On walls
 * the preview is turned to face out of the wall. Optional check points must each find the surface
 * just behind them, and trigger contacts from the tool or the detached preview block placement.
 * Update glides the preview toward the target and allows placement only once it is close. It sends
 * position and rotation to the server on fire or use, and rotates the preview with the reload
 * button.
 */
using UnityEngine;

public class SurfaceSnapFurnitureTool : FurnitureTool, IParentTrigger
{
    [SerializeField]
    private float _normalOffset;

    /// <summary>
    /// Private copy of the preview material, tinted with the manager's good or bad colour.
    /// </summary>
    private Material _prvMat;
    private bool _canPlace;
    private GameObject _prvObject;
    private Vector3 _prvUp;
    private Vector3 _prvNormal;
    private bool _isPrvObjectDetached;

    [SerializeField]
    private LayerMask _surfaceLM;
    [SerializeField]
    private bool _groundProjection;

    [SerializeField]
    private float _rotateAngle = 45f;

    [SerializeField]
    private bool _canRotate;
    [SerializeField]
    private float _initAngle;
    [SerializeField]
    private bool _smoothDump = true;
    private float _smoothTime = 0.1f;


    private Vector3 _currentVelocity;
    private Vector3 _targetPos;

    private bool _isVertical;

    [SerializeField]
    private Transform[] _surfaceCheckPoints;

	void Awake()
	{
        _prvMat = new Material(FurnitureManager.Instance.previewMaterial);
        _prvObject = transform.GetChild(0).gameObject;
        _prvObject.SetActive(false);
        _prvObject.transform.RotateAround(_prvObject.transform.position, _prvNormal, _initAngle);
        foreach (MeshRenderer mr in _prvObject.GetComponentsInChildren<MeshRenderer>())
        {
            mr.material = _prvMat;
        }
        _prvMat.color = FurnitureManager.Instance.colorGood;
    }

	void Start()
	{
        // Detached so the preview keeps its world pose rather than moving with the tool, and reset
        // to no rotation.
        _prvObject.transform.SetParent(null);
        _prvObject.transform.rotation = Quaternion.identity;
        if (_prvObject.TryGetComponent<OutTrigger>(out OutTrigger ot))
        {
            ot.SetParentTrigger(this);
        }
        _isPrvObjectDetached = true;
    }

    void OnDestroy()
	{
        // Before Start the preview is still a child and goes with this object; once detached it
        // has to be destroyed here.
        if (_isPrvObjectDetached)
        {
            Destroy(_prvObject);
        }
    }


    void FixedUpdate()
    {
        Ray ray = PlayerMovement.Instance.mainCamera.ViewportPointToRay(Vector3.one * 0.5f);
        if (Physics.Raycast(ray, out RaycastHit hit, rayDist, FurnitureManager.Instance.raycastLM))
        {
            if ((_surfaceLM.value & (1 << hit.collider.gameObject.layer)) != 0)
            {
                // Lifts the point off the surface; with an offset of 0.05 and an upward normal, a
                // hit at (1, 0, 2) gives (1, 0.05, 2).
                _targetPos = hit.point + hit.normal * _normalOffset;
                // A hidden preview jumps straight to the target, so it does not glide in from its
                // last position when it reappears.
                if (!_prvObject.activeSelf)
                {
                    _prvObject.transform.position = _targetPos;
                }
                _prvObject.SetActive(true);
                _prvNormal = hit.normal;
                Vector3 normalProj = Vector3.Project(hit.normal, Vector3.up);
                // The length of the normal's vertical part decides the wall case: a wall normal
                // (1, 0, 0) gives 0 and counts as vertical, a floor normal gives 1, and a normal
                // with y of exactly 0.5 does not count.
                _isVertical = normalProj.magnitude < 0.5;
                Vector3 targetForward = Vector3.forward;
                if (_isVertical)
                {
                    targetForward = hit.normal;
                    // On walls the preview faces along the normal with world up; this replaces any
                    // reload-button rotation each physics step while a wall is aimed at.
                    _prvObject.transform.rotation = Quaternion.LookRotation(targetForward, Vector3.up);
                }
                _canPlace = true;

                // Each check point casts 0.1 units toward the surface; one miss, such as a corner
                // hanging past an edge, blocks placement. An empty array skips the test.
                if (_surfaceCheckPoints.Length > 0)
                {
                    foreach (Transform checkPoint in _surfaceCheckPoints)
                    {
                        ray.origin = checkPoint.position;
                        ray.direction = -_prvNormal;
                        if (!Physics.Raycast(ray, out hit, 0.1f, _surfaceLM))
                        {
                            _canPlace = false;
                            break;
                        }
                    }
                }

            }
            else
            {
                _canPlace = false;
                _prvObject.SetActive(false);
            }
        }
        else if (_groundProjection)
        {
            // Starts one unit above the player and rayDist ahead; the 1.5 unit downward cast
            // reaches 0.5 below the player's position.
            Vector3 projOrigin = PlayerMovement.Instance.transform.position + Vector3.up + PlayerMovement.Instance.transform.forward * rayDist;
            ray.origin = projOrigin;
            ray.direction = Vector3.down;
            if (Physics.Raycast(ray, out hit, 1.5f, FurnitureManager.Instance.raycastLM))
            {
                if ((_surfaceLM.value & (1 << hit.collider.gameObject.layer)) != 0)
                {
                    _targetPos = hit.point + hit.normal * _normalOffset;
                    if (!_prvObject.activeSelf)
                    {
                        _prvObject.transform.position = _targetPos;
                    }
                    _prvObject.SetActive(true);
                    _prvNormal = hit.normal;
                    Vector3 normalProj = Vector3.Project(hit.normal, Vector3.up);
                    _isVertical = normalProj.magnitude < 0.5;
                    Vector3 targetForward = Vector3.forward;
                    if (_isVertical)
                    {
                        targetForward = hit.normal;
                        _prvObject.transform.rotation = Quaternion.LookRotation(targetForward, Vector3.up);
                    }
                    _canPlace = true;

                    if (_surfaceCheckPoints.Length > 0)
                    {
                        foreach (Transform checkPoint in _surfaceCheckPoints)
                        {
                            ray.origin = checkPoint.position;
                            ray.direction = -_prvNormal;
                            if (!Physics.Raycast(ray, out hit, 0.1f, _surfaceLM))
                            {
                                _canPlace = false;
                                break;
                            }
                        }
                    }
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
        }
        else
        {
            _canPlace = false;
            _prvObject.SetActive(false);
        }
        // Trigger callbacks that run after this step can still turn the tint bad.
        _prvMat.color = _canPlace ? FurnitureManager.Instance.colorGood : FurnitureManager.Instance.colorBad;
    }

    void Update()
    {
        if (_prvObject.activeSelf)
        {
            // SmoothDamp with a 0.1 s smooth time eases the preview in; with smoothing off it
            // snaps to the target.
            _prvObject.transform.position = _smoothDump ?
                Vector3.SmoothDamp(_prvObject.transform.position, _targetPos, ref _currentVelocity, _smoothTime) : _targetPos;
            // Placement waits until the preview is within 0.1 units of the target, so a click
            // during the glide is ignored; the flag stays cleared until the next FixedUpdate.
            _canPlace = _canPlace && Vector3.Distance(_prvObject.transform.position, _targetPos) < 0.1f;
        }
        if (_canPlace)
        {
            if (PlayerInput.Instance.GetFireInputDown() || PlayerInput.Instance.GetUseInputDown())
            {
                // Sends the preview's current pose, which the check above keeps within 0.1 units
                // of the target.
                FurnitureManager.Instance.PlaceFurnitureServerRpc(item.id, _prvObject.transform.position, _prvObject.transform.rotation);
                _prvObject.SetActive(false);
                SoundManager.Instance.Play(SoundEvent.FurnitureSet, _prvObject.transform.position);
            }
        }
        if (_canRotate && PlayerInput.Instance.GetReloadButtonDown())
        {
            // Turns about the last surface normal; at 45 degrees, eight presses make a full turn.
            _prvObject.transform.RotateAround(_prvObject.transform.position, _prvNormal, _rotateAngle);
        }
    }

    void OnDisable()
    {
        // The null check covers a preview that Unity has already destroyed, for example during
        // scene unload.
        if (_prvObject != null)
        {
            _prvObject.SetActive(false);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.isTrigger)
		{
            return;
		}
        _prvMat.color = FurnitureManager.Instance.colorBad;
        // Any non-trigger collider touching the tool blocks placement until the next FixedUpdate
        // sets the flag again.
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
        // Same rule as OnTriggerStay, for contacts reported through the preview's OutTrigger.
        _prvMat.color = FurnitureManager.Instance.colorBad;
        _canPlace = false;
    }
}
