// Stand-in for Unity.Netcode.Components: NetworkAnimator hands its triggers to the object's Animator.
namespace Unity.Netcode.Components {
    public class NetworkAnimator : NetworkBehaviour {
        public void SetTrigger(string triggerName) => GetComponent<UnityEngine.Animator>()?.SetTrigger(triggerName);
    }
}
