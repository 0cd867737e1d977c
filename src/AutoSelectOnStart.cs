/*
 * Declares a component with no fields or callbacks of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AutoSelectOnStart : MonoBehaviour
{
}
