/*
 * A thrown fishing float reports where it lands. It tilts during flight, and any collision freezes
 * it and plays a water or ground sound. Entering a trigger that carries a FishingSpot also starts
 * a splash effect and a bobbing motion. It then moves its owning FishingRodTool into
 * WaitingForFishBite and registers that rod with the spot. The rod sets fishingRod right after
 * spawning the float, so the float can call back into it.
 */
using DG.Tweening;
using FMODUnity;
using UnityEngine;

public class FishingFloat : MonoBehaviour
{
    public Transform tip;
    public FishingRodTool fishingRod;
    [SerializeField] private Collider floatCollider;
    [SerializeField] private ParticleSystem particle;
    
    private FishingSpot lastFishingSpot;
    private Rigidbody floatRB;
    private Tween rotateTween;
    
    private void Awake() => floatRB = GetComponent<Rigidbody>();

    private void Start()
    {
        // During flight the float starts at zero rotation and turns to 120 degrees on X over 1.5
        // seconds. SetLink kills the tween if the float is destroyed first.
        rotateTween = transform.
            DOLocalRotate(new Vector3(120f, 0, 0), 1.5f).
            From(new Vector3(0, 0, 0), true).
            SetLink(gameObject);
    }

    private void OnCollisionEnter(Collision other)
    {
        Debug.Log("OnCollisionEnter: " + other.gameObject.tag);
        // Any collision stops the float, not only water. The tag only selects which landing sound
        // plays.
        StopMoving(other.gameObject.CompareTag("Water"));
    }

    private void StopMoving(bool isWater = false)
    {
        // Disabling the collider stops further collision and trigger events, and a kinematic body
        // no longer responds to forces. Together these keep the float where it landed.
        floatCollider.enabled = false;
        floatRB.isKinematic = true;
        rotateTween.Kill();

        SoundManager.Instance.Play(
            isWater ? SoundEvent.FishingRodBobberHitWater : SoundEvent.FishingRodBobberHitGround,
            transform.position);
    }

    private void DoYoYoFloatMovement()
    {
        // The float first sinks 0.2 units over one second, then moves up and down between its
        // resting point and 0.1 units lower.
        DOTween.Sequence()
            .Append(transform.DOLocalMoveY(transform.position.y - 0.20f, 1f))
            .Append(transform.DOLocalMove(transform.position - new Vector3(0, 0.1f, 0), 2f)
                .SetLoops(-2, LoopType.Yoyo).SetEase(Ease.Linear))
            .SetLink(gameObject);
    }
    
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.TryGetComponent(out lastFishingSpot))
        {
            StopMoving(other.gameObject.CompareTag("Water"));
            
            particle.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
            particle.Play();
            
            DoYoYoFloatMovement();
            fishingRod.state = FishingRodTool.FishingState.WaitingForFishBite;
            lastFishingSpot.AddNewRod(fishingRod);
            fishingRod.lastFishingSpot = lastFishingSpot;
        }
    }
}
