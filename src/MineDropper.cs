/*
 * Holds one inspector-assigned transform, public for other code to read.
 */
using UnityEngine;

public class MineDropper : MonoBehaviour {
    [SerializeField]
    public Transform dropperTransform;
}
