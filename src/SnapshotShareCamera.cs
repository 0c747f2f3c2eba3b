/*
 * After this camera renders, it has ShareSnapshot copy the render texture into its shareable
 * texture.
 */
using UnityEngine;

public class SnapshotShareCamera : MonoBehaviour {

    [SerializeField]
    private ShareSnapshot shareSnapshot;

    private void OnPostRender() {
        shareSnapshot.ProcessSnapshot();
    }
}
