/*
 * Turns a head toward the local player's camera with an animation-rigging aim constraint, using
 * DOTween to move the aim target and fade the rig weight. A coroutine checks distance every half
 * second and switches looking on or off with hysteresis. While looking is on, FixedUpdate
 * retargets the aim point each time the previous move tween ends. It falls back to looking forward
 * once the camera leaves the allowed angle.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Animations.Rigging;
using DG.Tweening;

public class HeadFollowing : MonoBehaviour
{
    [SerializeField]
    private MultiAimConstraint aimRig;
    [SerializeField]
    private Transform lookAtTarget;
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private Transform constrainedObject;
    [SerializeField]
    private float maxHeadRotationAngle = 85;
    [SerializeField]
    private Vector2 detectRange = new Vector2(5, 10);
    [SerializeField]
    private float moveDuration = 0.7f;
    [SerializeField]
    private bool oppositeHorizontal;
    [SerializeField]
    private bool oppositeVertical;
    [SerializeField]
    private bool overrideY;
    [SerializeField]
    private float overridedY;

    private bool isLookAtPlayer;
    private Tween lookAtPlayerTween;
    private Tween lookOutPlayerTween;

    private Vector3 defaultLookAtPosition;

    void Awake()
    {
        // Aligns the reference transform with the rig's constrained object, so the angle check
        // measures from that point.
        constrainedObject.position = aimRig.data.constrainedObject.position;

        // Stored as a world position, so LookForward returns to this spot even if the object moves
        // later.
        defaultLookAtPosition = lookAtTarget.position;
    }

    void Start()
    {
        StartCoroutine(CheckDistToPlayers());

        LookForward();
    }

    void FixedUpdate()
    {
        if (!isLookAtPlayer) return;

        // Waiting for the previous move to finish limits retargeting to about once per
        // moveDuration.
        if (lookAtPlayerTween.IsActive()) return;

        if (!PlayerManager.Instance.isLocalPlayerSpawned) return;

        var target = PlayerMovement.Instance.mainCamera.transform.position;

        // The first vector reduces to transform.forward times 2, so this is the yaw angle around
        // world up between the facing direction and the camera. isLookAtPlayer stays true, so
        // tracking resumes once the camera is back within the angle.
        if (Mathf.Abs(Vector3.SignedAngle(constrainedObject.position + transform.forward * 2 - constrainedObject.position, target - constrainedObject.position, Vector3.up)) > maxHeadRotationAngle)
        {
            LookForward();
            return;
        }

        var localPos = transform.InverseTransformPoint(target);
        // Negating local x and z mirrors the target through the object's vertical axis, so local
        // (2,1,3) becomes (-2,1,-3). overrideY is applied last and replaces any vertical flip.
        if (oppositeHorizontal)
        {
            localPos.x = -localPos.x;
            localPos.z = -localPos.z;
        }
        if (oppositeVertical)
        {
            localPos.y = -localPos.y;
        }
        if (overrideY)
        {
            localPos.y = overridedY;
        }
        var worldPos = transform.TransformPoint(localPos);

        lookAtPlayerTween = lookAtTarget.DOMove(worldPos, moveDuration);

        DOTween.To(() => aimRig.weight, x => aimRig.weight = x, 1, moveDuration);
    }

    private IEnumerator CheckDistToPlayers()
    {
        var nearPlayer = false;

        while (gameObject.activeInHierarchy)
        {
            yield return new WaitForSeconds(0.5f);

            if (PlayerManager.Instance.isLocalPlayerSpawned)
            {
                var dist = Vector3.Distance(transform.position, PlayerMovement.Instance.transform.position);

                // With the default range of 5 to 10, looking starts below 5 units and stops above
                // 10. Between the two, the current state holds.
                if (dist < detectRange.x && !nearPlayer)
                {
                    OnPlayerCome();
                    nearPlayer = true;
                }
                else if (dist > detectRange.y && nearPlayer)
                {
                    OnPlayerGone();
                    nearPlayer = false;
                }
            }
        }
    }

    private void OnPlayerCome()
    {
        isLookAtPlayer = true;
        animator.SetBool("IsLookingAtPlayer", true);
    }

    private void OnPlayerGone()
    {
        LookOutPlayer();
        animator.SetBool("IsLookingAtPlayer", false);
    }

    public void LookOutPlayer()
    {
        isLookAtPlayer = false;

        if (isLookAtPlayer || lookOutPlayerTween.IsActive())
        {
            return;
        }

        LookForward();
    }

    public void LookForward()
    {
        lookAtTarget.DOMove(defaultLookAtPosition, moveDuration);

        DOTween.To(() => aimRig.weight, x => aimRig.weight = x, 0, moveDuration);
    }
}
