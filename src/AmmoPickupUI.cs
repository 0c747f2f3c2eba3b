using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Floating "+N" shown where something was picked up; it goes back to the pool after a moment.
/// </summary>
public class AmmoPickupUI : MonoBehaviour {
	public enum IndicatorType {
		HEALTH,
		GRENADE
	}

	[SerializeField]
	private Text amountText;
	/// <summary>
	/// One icon per IndicatorType, in its order.
	/// </summary>
	[SerializeField]
	private GameObject[] icons = new GameObject[0];
	[SerializeField]
	private float duration = 1.5f;

	public void Indicate(IndicatorType type, int amount) {
		amountText.text = "+" + amount;
		for (int i = 0; i < icons.Length; i++) {
			icons[i].SetActive(i == (int)type);
		}
		StartCoroutine(ReturnToPool());
	}

	private IEnumerator ReturnToPool() {
		yield return new WaitForSeconds(duration);
		ObjectPoolManager.DestroyPooled(gameObject);
	}
}
