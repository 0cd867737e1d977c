/*
 * Holds an Item reference and a protected ray distance defaulting to 5.
 */
using UnityEngine;

public class FurnitureTool : MonoBehaviour
{
    public Item item;

    [SerializeField] protected float rayDist = 5f;
}
