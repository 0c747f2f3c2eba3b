/*
 * Gives every mesh renderer under this object, including inactive ones, one shared skin material.
 */
using UnityEngine;

public class SkinPart : MonoBehaviour {

    /// <summary>
    /// The first renderer's material is passed to PrefabFactory.SkinMaterial to build the tinted
    /// material, which is then shared by all the others. Returns null when there are no renderers.
    /// </summary>
    public Material Colorize(Color color) {
        Material mat = null;
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true)) {
            if (mat != null) {
                // Reading mr.material makes a per-renderer copy. Destroying it before assigning
                // the shared material keeps that copy from lingering.
                Destroy(mr.material);
                mr.sharedMaterial = mat;
            } else {
                mat = PrefabFactory.Instance().SkinMaterial(color, mr.material);
                Destroy(mr.material);
                mr.sharedMaterial = mat;
            }
        }

        return mat;
    }

    public void ShareMaterial(Material sharedMaterial) {
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true)) {
            Destroy(mr.material);
            mr.sharedMaterial = sharedMaterial;
        }
    }

    private void OnDestroy() {
    }

}
