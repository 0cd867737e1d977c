/*
 * A component with empty Start and Update methods, so it adds no behaviour.
 */
using UnityEngine;

public class MerchantQuestController : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
