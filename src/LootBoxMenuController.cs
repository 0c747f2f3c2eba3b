/*
 * Opens the loot-box menu by activating the LootBox's grandparent object, then starts the box with
 * the given type.
 */
using UnityEngine;

public class LootBoxMenuController : MonoBehaviour 
{
	public static bool lastMenuWasStore;
	[SerializeField]
	private LootBox lootBox;

	void Start()
	{
	}
	
	void Update() 
	{
	}
    
	public void Open(int boxType, bool noDuplicates = false)
	{
		lootBox.transform.parent.parent.gameObject.SetActive(true);
		lootBox.StartLootBox(boxType, noDuplicates);
    } 
}
