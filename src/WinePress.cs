/*
 * A grape press. Each time a Player-tagged collider enters its trigger, the server moves one unit
 * from grapesSS to wineWortSS, and all clients then play a squash tween and particles.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Unity.Netcode;

public class WinePress : NetworkBehaviour
{
    [SerializeField] private SupplySource grapesSS;
    [SerializeField] private SupplySource wineWortSS;
    [SerializeField] private Transform bunchMesh;

    [SerializeField] private float shakeTime = 0.3f;
    [SerializeField] private List<ParticleSystem> jumpParticles = new();

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            OnBunchTriggerEnterServerRpc();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void OnBunchTriggerEnterServerRpc()
    {
        // Both limits must hold. Example: with 3 grapes and wort already at maxValue, nothing
        // moves and no shake plays.
        if (grapesSS.value.Value > 0 && wineWortSS.value.Value < wineWortSS.maxValue)
        {
            grapesSS.value.Value--;
            wineWortSS.value.Value++;

            ShakeBunchScaleClientRpc();
        }
    }

    [ClientRpc]
    public void ShakeBunchScaleClientRpc()
    {
        // The punch brings the Y scale down to about 0.01 at its peak, and the tween ends with
        // this object.
        float shift = bunchMesh.localScale.y - 0.01f;

        bunchMesh.DOPunchScale(new Vector3(0, -shift, 0), shakeTime, 0).SetLink(gameObject);

        foreach (var particle in jumpParticles)
        {
            particle.Play();
        }
    }
}
