/*
 * Runs a networked nest that stays kinematic and protected until its vines fall, then becomes
 * hittable and dissolves when it dies. Hit and death handlers on the nest's Vulnerable are hooked
 * on every peer for the visual reactions, while vine deaths are watched only on the server. When
 * enough vines are down, the server lifts invincibility and uses an RPC to make every client
 * redden and enlarge the eyes. After death the server despawns the object once the dissolve tween
 * has had time to finish.
 */
using System.Collections;
using DG.Tweening;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

public class EvilNest : NetworkBehaviour
{
    [SerializeField] private Vulnerable vulnerable;
    [SerializeField] private Vulnerable[] vines;
    [SerializeField] private GameObject moss;
    [SerializeField] private int disolveDuration = 1;
    [SerializeField] private MeshRenderer eyesMeshRenderer;
    [SerializeField] private MeshRenderer bodyMeshRenderer;
    [SerializeField] private Material defaultEyesMaterial;
    [SerializeField] private Material redEyesMaterial;
    [SerializeField] private float eyesTargetScale;
    [SerializeField] private float eyesMaterialTransitionTime;
    private float currentEyesMaterialTransitionTime;
    private Rigidbody _nestRb;
    private bool needEyesTransition;


    private void Awake()
    {
        // The Rigidbody belongs to the Vulnerable's object, not this one; making it kinematic
        // keeps the nest still while the vines protect it.
        _nestRb = vulnerable.GetComponent<Rigidbody>();
        _nestRb.isKinematic = true;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        _nestRb.isKinematic = true;
        vulnerable.onHit += OnHit;
        vulnerable.onDeath += OnDeath;

        // Vine handling changes networked state (vine hp, the nest's invincibility), so only the
        // server subscribes, and despawn unsubscribes under the same check.
        if (!IsServer) return;

        foreach (var vine in vines) vine.onDeath += OnVineDeath;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        vulnerable.onHit -= OnHit;
        vulnerable.onDeath -= OnDeath;

        if (!IsServer) return;

        foreach (var vine in vines) vine.onDeath -= OnVineDeath;
    }

    private void Update()
    {
        // Runs only after EnableEyesClientRpc has set the flag, moving progress from 0 toward 1
        // over eyesMaterialTransitionTime seconds; with 2 s at 60 fps, each frame adds about
        // 0.008.
        if (needEyesTransition && currentEyesMaterialTransitionTime < eyesMaterialTransitionTime)
        {
            currentEyesMaterialTransitionTime += Time.deltaTime;
            var progress = currentEyesMaterialTransitionTime / eyesMaterialTransitionTime;

            eyesMeshRenderer.material.Lerp(defaultEyesMaterial, redEyesMaterial, progress);
        }
    }

    private void OnHit(Vulnerable vulnerable, ushort value)
    {
        DoEyesBlink();
    }

    private void OnVineDeath(Vulnerable vulnerable)
    {
        // Counts the vines whose hp is zero; with three vines and two at zero the count is 2,
        // which passes the check below.
        byte aliveVinesCount = 0;
        foreach (var vine in vines)
        {
            if (vine.hp.Value == 0) aliveVinesCount++;
        }

        if (aliveVinesCount > 1)
        {
            foreach (var vine in vines)
            {
                // Each vine still above zero is hit with Hit(100, 0), and then the nest itself is
                // opened to damage and physics.
                if (vine.hp.Value > 0) vine.Hit(100, 0);
            }

            this.vulnerable.invinsible.Value = false;
            _nestRb.isKinematic = false;
            EnableEyesClientRpc();
        }
    }

    private void OnDeath(Vulnerable vulnerable)
    {
        PlayDisolveEffect();

        // The dissolve plays on every peer, but only the server despawns, after disolveDuration
        // seconds, the same length as the fade tween.
        if(IsServer) StartCoroutine(DespawnAfterDelay(disolveDuration));
    }

    [ClientRpc]
    private void EnableEyesClientRpc()
    {
        // The flag starts the material lerp in Update, and SetLink kills the scale tween if this
        // object is destroyed first.
        needEyesTransition = true;

        eyesMeshRenderer.transform
            .DOScale(eyesTargetScale, 0.3f)
            .SetLink(gameObject);
    }

    private void DoEyesBlink()
    {
        // The contour radius goes to 0.5 in 0.1 s and yoyos back, a 0.2 s flash, while the eyes
        // pulse to 0.01 above their target scale.
        DOTween
            .To(() => eyesMeshRenderer.material.GetFloat("_Contour_Radius"),
                val => eyesMeshRenderer.material.SetFloat("_Contour_Radius", val), 0.5f, 0.1f)
            .SetLoops(2, LoopType.Yoyo)
            .SetLink(gameObject);
        
        eyesMeshRenderer.transform
            .DOScale(eyesTargetScale + 0.01f, 0.1f)
            .SetLoops(2, LoopType.Yoyo)
            .SetLink(gameObject);
    }

    private void PlayDisolveEffect()
    {
        moss.SetActive(false);
        eyesMeshRenderer.gameObject.SetActive(false);
        // Assigns a new copy of the material, so the dissolve value is animated on this renderer's
        // own material, from its current value up to 1.
        bodyMeshRenderer.material = new Material(bodyMeshRenderer.material);
        var tempMaterial = bodyMeshRenderer.material;
        DOTween.To(() => tempMaterial.GetFloat("_Disolve"), v => tempMaterial.SetFloat("_Disolve", v), 1f, disolveDuration).SetLink(gameObject);
    }

    private IEnumerator DespawnAfterDelay(int delay)
    {
        yield return new WaitForSeconds(delay);
        // Runs only on the server, because OnDeath starts this coroutine only there.
        GetComponent<NetworkObject>().Despawn();
    }
}
