/*
 * Plays a spawn effect and sound where the object starts; Hit plays the death effect and sound at
 * the same spot, then deactivates the object without destroying it.
 */
using UnityEngine;

public class HologramEnemy : MonoBehaviour {
    [SerializeField] private GameObject spawnEffect;
    [SerializeField] private GameObject dieEffect;
    [SerializeField] private AudioClip spawnSound;
    [SerializeField] private AudioClip dieSound;

    void Start () {
        Instantiate(spawnEffect, transform.position, transform.rotation);
        AudioSource.PlayClipAtPoint(spawnSound, transform.position);
    }
	
	public void Hit () {
		Instantiate(dieEffect, transform.position, transform.rotation);
        AudioSource.PlayClipAtPoint(dieSound, transform.position);
        gameObject.SetActive(false);
    }
}
