/*
 * Hides its own GameObject when Dismiss is called, for example from a button.
 */
using UnityEngine;

public class SignInBG : MonoBehaviour {

    public void Dismiss() {
        gameObject.SetActive(false);
    }
}
