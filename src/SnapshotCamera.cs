/*
 * After this camera renders, it asks the assigned HighScoreSnapshot to process the frame.
 */
using UnityEngine;

public class SnapshotCamera : MonoBehaviour {

    [SerializeField]
    private HighScoreSnapshot highScoreSnapshot;

    private void OnPostRender() {
        highScoreSnapshot.ProcessSnapshot();
    }
}
