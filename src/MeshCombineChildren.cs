/*
 * Declares empty Start and Update callbacks, so it has no runtime effect.
 */
using UnityEngine;

public class MeshCombineChildren : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}

}
