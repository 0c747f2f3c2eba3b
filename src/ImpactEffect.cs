/*
 * Plays the standard impact sound at 0.7 volume, shows or hides its basic visual, and can stop
 * every child particle system, inactive ones included.
 */
using UnityEngine;

public class ImpactEffect : DestroyAfter {
	[SerializeField] private GameObject basicEffect;

	public void Impact(bool render){
		SoundManager.PlaySoundAt(GameSound.Gameplay_Impact_Standard, transform.position, 0.7f);

		basicEffect.SetActive(render);
	}

	protected virtual void PreDestroy(){
		foreach(ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)){
			p.Stop();
		}
	}
}
