/*
 * On the first trigger contact with a Water-layer collider, plays a splash sound once. It also
 * spawns a splash effect, destroyed after three seconds, but only if the position passes the
 * play-area cull test.
 */
using UnityEngine;

public class RagdollSplash : MonoBehaviour
{
	[SerializeField]
	private GameObject splashEffect;

	private bool splashed;

	public void OnTriggerEnter(Collider other)
	{
		if (splashed)
		{
			return;
		}
		if (other.gameObject.layer == LayerMask.NameToLayer("Water"))
		{
			if (PlayAreaWall.Instance().ArCullTest(base.transform.position))
			{
				GameObject splash = Object.Instantiate(splashEffect, base.transform.position, Quaternion.identity);
				Object.Destroy(splash, 3f);
			}
			splashed = true;
			SoundManager.PlaySoundAt(GameSound.Gameplay_Water_Splash, base.transform.position, 1f);
		}
	}
}
