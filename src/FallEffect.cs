/*
 * On the server only, a collision with any object on the detection layers starts a shake at this
 * object's position. It then tells every client to spawn the break particles and play the
 * wood-break sound there, and freezes the body's physics if that option is set.
 */
using UnityEngine;
using Unity.Netcode;

public class FallEffect : NetworkBehaviour
{
    [SerializeField]
    private EvilNest evilNest;
    [SerializeField]
    private LayerMask fallDetectionLayer;
    [SerializeField]
    private GameObject fallParticles;
    [SerializeField]
    private bool isKinematicOnFall;

    private Rigidbody rigidbody;

    void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
    }

    void OnCollisionEnter(Collision other)
    {
        if (!IsServer)
        {
            return;
        }

        // Tests the other object's layer bit against the mask. For example, an object on layer 8
        // checks bit 1 << 8 = 256.
        if ((fallDetectionLayer & (1 << other.gameObject.layer)) != 0)
        {
            ShakeManager.Instance.InvokeShake(transform.position, 20f);

            if (fallParticles != null)
            {
                PlayFallParticlesClientRpc();
            }
            if (isKinematicOnFall)
            {
                rigidbody.isKinematic = true;
            }
        }
    }

    [ClientRpc]
    void PlayFallParticlesClientRpc()
    {
        Instantiate(fallParticles, transform.position, transform.rotation);
        SoundManager.Instance.Play(SoundEvent.WoodBreak, transform.position);
    }
}
