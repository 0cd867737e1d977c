/*
 * Empty MonoBehaviour: Start and Update have no bodies, so it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewGameUI : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }

}
