// Stand-in for Unity.Netcode.Components: NetworkAnimator hands its triggers to the object's Animator.
namespace Unity.Netcode.Components {
    public class NetworkAnimator : NetworkBehaviour {
        /// <summary>Sets the trigger on this object's Animator (the engine modules' stand-in, found by its name).</summary>
        public void SetTrigger(string triggerName) {
            var animator = gameObject.GetComponent("Animator");
            animator?.GetType().GetMethod("SetTrigger", new[] { typeof(string) })?.Invoke(animator, new object[] { triggerName });
        }
    }
}
