/*
 * Sets the light's intensity every frame from the curve, sampled at seconds since game start.
 */
using UnityEngine;

public class ParticlesLightController : MonoBehaviour
{
    [SerializeField] AnimationCurve lightIntensity;
    [SerializeField] Light furnaceLight;
    
    private void Update()
    {
        furnaceLight.intensity = lightIntensity.Evaluate(UnityEngine.Time.time); 
    }
}
