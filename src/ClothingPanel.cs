using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One panel of the character menu: an entry per clothing item of clothingType, rebuilt whenever
/// the panel is enabled.
/// </summary>
public class ClothingPanel : MonoBehaviour
{
    public Clothing.Type clothingType;

    [SerializeField]
    private ClothingPanelEntry entryPrefab;
    [SerializeField]
    private Transform entryParent;

    private readonly List<ClothingPanelEntry> entries = new List<ClothingPanelEntry>();

    public void OnEnable()
    {
        Depopulate();
        foreach (PrefabFactory.PrefabEntry prefabEntry in PrefabFactory.Instance().StarterClothingEntries(clothingType))
        {
            Clothing clothing = prefabEntry.gameObject.GetComponent<Clothing>();
            if (clothing.doNotUse)
            {
                continue;
            }
            ClothingPanelEntry entry = Instantiate(entryPrefab, entryParent);
            entry.Populate(this, clothing);
            entries.Add(entry);
        }
    }

    public void Depopulate()
    {
        foreach (ClothingPanelEntry entry in entries)
        {
            Destroy(entry.gameObject);
        }
        entries.Clear();
    }

    /// <summary>
    /// Takes off the item of this panel's type.
    /// </summary>
    public void RemoveClothing()
    {
        Clothing.DeselectClothing(clothingType);
        SoundManager.PlaySound2D(GameSound.Menu_Back);
        Refresh();
    }

    /// <summary>
    /// Wears the item; called by an entry of this panel.
    /// </summary>
    public void Select(string id)
    {
        Clothing.SelectClothing(clothingType, id);
        SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Clothing);
        Refresh();
    }

    /// <summary>
    /// Redraws the entries and the soldier stand after the selection changed.
    /// </summary>
    private void Refresh()
    {
        foreach (ClothingPanelEntry entry in entries)
        {
            entry.Refresh();
        }
        SoldierStand.Instance().Repopulate();
    }
}
