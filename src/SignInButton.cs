using UnityEngine;

/// <summary>
/// Behaviour with empty Unity callbacks.
/// </summary>
public class SignInButton : MonoBehaviour {

    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
