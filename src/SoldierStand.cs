/*
 * Keeps a persistent menu mannequin dressed in the player's current selection. Repopulate runs
 * each time the stand is enabled. It first recycles existing clothing and destroys old children,
 * then builds a body from the selected head. Next it rigs each selected hat, mask, shirt, pants
 * and shoes item whose id is non-empty, and adds the default gun. A coroutine then moves the whole
 * body onto the "UI_World" layer after the frame ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoldierStand : MonoBehaviour {

    [SerializeField]
    private Transform bodyParent;

    private static SoldierStand _instance;

    public static SoldierStand Instance() {
        return _instance;
    }

    /// <summary>
    /// Singleton kept across scene loads, so Instance() returns the latest stand that woke.
    /// </summary>
    private void Awake() {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnEnable() {
        Repopulate();
    }

    public void Repopulate () {
        // Clothing is recycled before its parent objects are destroyed below.
        // GetComponentsInChildren without true skips inactive clothing.
        foreach (Clothing c in bodyParent.GetComponentsInChildren<Clothing>()) {
            if (c != bodyParent) {
                c.Recycle();
            }
        }
        foreach (Transform t in bodyParent) {
            if (t != bodyParent) {
                Destroy(t.gameObject);
            }
        }

        Head h = Head.Create(Head.SelectedHeadId());
        Body b = Body.Create(h.male);
        // The "Menu" trigger selects the animator state used for the stand.
        b.GetComponentInChildren<Animator>().SetTrigger("Menu");
        b.transform.SetParent(bodyParent);
        b.transform.localScale = Vector3.one;
        b.transform.localPosition = Vector3.zero;
        b.transform.localRotation = Quaternion.identity;
        b.RigHead(h);
        b.RigAimUpPivot();


        string hat = Clothing.SelectedClothingId(Clothing.Type.HAT);
        // Slots with no selected id are left empty. A null or empty id simply skips that piece.
        if (!string.IsNullOrEmpty(hat)) {
            Clothing hatObject = PrefabFactory.Instance().CreateClothingPrefab(hat).GetComponent<Clothing>();
            b.RigClothing(hatObject, true, false);
        }
        string mask = Clothing.SelectedClothingId(Clothing.Type.MASK);
        if (!string.IsNullOrEmpty(mask)) {
            Clothing maskObject = PrefabFactory.Instance().CreateClothingPrefab(mask).GetComponent<Clothing>();
            b.RigClothing(maskObject, true, false);
        }
        string shirt = Clothing.SelectedClothingId(Clothing.Type.SHIRT);
        if (!string.IsNullOrEmpty(shirt)) {
            Clothing shirtObject = PrefabFactory.Instance().CreateClothingPrefab(shirt).GetComponent<Clothing>();
            b.RigClothing(shirtObject, true, false);
        }
        string pants = Clothing.SelectedClothingId(Clothing.Type.PANTS);
        if (!string.IsNullOrEmpty(pants)) {
            Clothing pantsObject = PrefabFactory.Instance().CreateClothingPrefab(pants).GetComponent<Clothing>();
            b.RigClothing(pantsObject, true, false);
        }
        string shoes = Clothing.SelectedClothingId(Clothing.Type.SHOES);
        if (!string.IsNullOrEmpty(shoes)) {
            Clothing shoesObject = PrefabFactory.Instance().CreateClothingPrefab(shoes).GetComponent<Clothing>();
            b.RigClothing(shoesObject, true, false);
        }

        b.RigGun(Gun.CreateFromDescriptor(Gun.DefaultDescriptor()));


        StartCoroutine(WaitThenChangeLayer(b));
    }

    IEnumerator WaitThenChangeLayer(Body b) {
        // The layer is set only after the end of the frame, so the objects rigged above are
        // included in the recursive change.
        yield return new WaitForEndOfFrame();
        Util.SetLayerRecursively(b.gameObject, LayerMask.NameToLayer("UI_World"));
    }

    void Update () {
		
	}
}
