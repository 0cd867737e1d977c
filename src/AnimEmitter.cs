/*
 * Forwards an animation event to the cooking device's particle effect.
 */
using UnityEngine;

public class AnimEmitter : MonoBehaviour {
    [SerializeField] CookingDeviceView cookingDeviceView;

    public void OnAnim() {
        cookingDeviceView.PlayDeviceActionParticles();
    }
}
