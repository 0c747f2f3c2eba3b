/*
 * Starts hidden. Each later time the object is enabled, it stays active for waitTime seconds and
 * then deactivates itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HighlightFlash : MonoBehaviour {

    [SerializeField]
    private float waitTime = 0.5f;

	void Start ()
    {
        // Start runs after the first OnEnable, so the first activation is turned off at once and
        // its wait is cancelled.
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        StartCoroutine(HoldOn());
    }

    IEnumerator HoldOn()
    {
        yield return new WaitForSeconds(waitTime);

        gameObject.SetActive(false);
    }
}
