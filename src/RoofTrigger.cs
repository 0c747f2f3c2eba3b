/*
 * Hides a set of roof panels while the observer player's colliders are inside this trigger, and
 * shows them again once all of them have left. A counter tracks how many observer colliders are
 * inside. The panel list can be rebuilt from Roof-layer objects that overlap this object's box
 * colliders.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoofTrigger : MonoBehaviour
{
	[SerializeField]
	private GameObject[] roofPanels;

	private int contacts;

	private NetworkedPlayer contactPlayer;

	public void OnTriggerEnter(Collider other)
	{
		// TryGet overwrites contactPlayer on every call, and only the observer player is counted.
		// Panels hide when the count is exactly 1, so the first entry hides them and later entries
		// change nothing.
		if (ColliderDictionaryManager.Instance.TryGet(other, out contactPlayer) && this.contactPlayer != null && this.contactPlayer == NetworkedPlayer.observerPlayer)
		{
			this.contacts++;
		}
		if (this.contacts == 1)
		{
			this.Hide();
		}
	}

	public void OnTriggerExit(Collider other)
	{
		if (ColliderDictionaryManager.Instance.TryGet(other, out contactPlayer) && this.contactPlayer != null && this.contactPlayer == NetworkedPlayer.observerPlayer)
		{
			this.contacts--;
		}
		// Resetting to zero keeps the counter from going negative, so panels are shown again even
		// after an exit that had no counted entry.
		if (contacts <= 0)
		{
			this.contacts = 0;
			this.Show();
		}
	}

	private void Show()
	{
		for (int i = 0; i < this.roofPanels.Length; i++)
		{
			this.roofPanels[i].gameObject.SetActive(true);
		}
	}

	private void Hide()
	{
		for (int i = 0; i < this.roofPanels.Length; i++)
		{
			this.roofPanels[i].gameObject.SetActive(false);
		}
	}

	public void RegisterRoofPanels()
	{
		Debug.LogFormat("Registering roof panels");
		List<GameObject> panels = new List<GameObject>();
		foreach (BoxCollider boxCollider in GetComponentsInChildren<BoxCollider>())
		{
			// The overlap uses the box's own transform and half of its scaled size, because
			// OverlapBox takes half extents.
			Collider[] overlaps = Physics.OverlapBox(boxCollider.transform.TransformPoint(boxCollider.center), Vector3.Scale(boxCollider.size, boxCollider.transform.lossyScale) / 2f, boxCollider.transform.rotation, 1 << LayerMask.NameToLayer("Roof"), UnityEngine.QueryTriggerInteraction.Collide);
			foreach (Collider collider in overlaps)
			{
				// Each object is added only once, even when it overlaps several boxes; the result
				// replaces the current panel list.
				if (!panels.Contains(collider.gameObject))
				{
					panels.Add(collider.gameObject);
					Debug.LogFormat("Adding {0}", collider.gameObject.name);
				}
			}
		}
		Debug.LogFormat("Found {0} roof panels", panels.Count);
		this.roofPanels = panels.ToArray();
	}
}
