/*
 * Builds a posed character from saved high-score data, renders it once through a dedicated camera
 * into a render texture, and shares the result. MakeHighestSnapshot loads the saved record from
 * PlayerPrefs, or saves a default one, and passes it to MakeSnapshot. MakeSnapshot rebuilds the
 * body under bodyParent and starts a coroutine that renders the camera. The camera's post-render
 * hook then calls ProcessSnapshot, which copies the render texture into snapshotTexture. Share
 * attaches that texture to a native share sheet, and a completed share unlocks the remembered
 * prize entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

public class ShareSnapshot : MonoBehaviour {

    /// <summary>
    /// Shape of the JSON stored under the "highScoreInfo" key. It must stay serializable so
    /// JsonUtility can write and read its public fields.
    /// </summary>
    [System.Serializable]
    public class ShareInfo {
        public int rank;
        public string headId;
        public string[] baseClothingIds;
        public Clothing.ClothingComboDescriptor[] armor;
        public Gun.GunDescriptor[] guns;
    }

    [SerializeField]
    private new Camera camera;
    [SerializeField]
    private Image snapshotImage;
    [SerializeField]
    private Transform bodyParent;
    [SerializeField]
    private RenderTexture snapshotRenderTexture;
    [SerializeField]
    private Text rankText;
    [SerializeField]
    private GameObject[] rankPlaqueImages;
    [SerializeField]
    private Image frame;

    /// <summary>
    /// Owned by this component. Each ProcessSnapshot destroys the previous texture before making a
    /// new one, and Share sends whatever texture is current.
    /// </summary>
    private Texture2D snapshotTexture;  
    /// <summary>
    /// Starts at 1000 and is overwritten with the saved rank when a stored record loads. A rank of
    /// 1000 means no real placement, so MakeSnapshot shows no rank text for it.
    /// </summary>
    public static int highestRank = 1000;
    private static ShareSnapshot _instance;
    private int lastRank = 0;

    private ClothingPanelEntry prizeEntry;

    /// <summary>
    /// Registers the singleton and keeps it alive across scene loads, so every scene reaches the
    /// same snapshot rig.
    /// </summary>
    private void Awake() {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static ShareSnapshot Instance() {
        return _instance;
    }

    private void Start () {
        MakeHighestSnapshot();

    }

    public void MakeHighestSnapshot() {

        // The saved record is used only when the key exists, the string is non-empty and it
        // parses. Any failure falls through to the default record below.
        if (PlayerPrefs.HasKey("highScoreInfo")) {
            string serializedInfo = PlayerPrefs.GetString("highScoreInfo");
            if (!string.IsNullOrEmpty(serializedInfo)) {
                ShareInfo info = JsonUtility.FromJson<ShareInfo>(serializedInfo);
                if (info != null) {
                    highestRank = info.rank;
                    makeSnapshot(info.headId, info.baseClothingIds, info.armor, info.guns, info.rank);
                    return;
                }
            }
        }
        // Default record: rank 1000, the currently selected head, shirt and pants, no armor, and
        // the default gun.
        ShareInfo defaultInfo = new ShareInfo();
        defaultInfo.rank = 1000;
        defaultInfo.headId = Head.SelectedHeadId();
        defaultInfo.baseClothingIds = new string[2];
        defaultInfo.baseClothingIds[0] = Clothing.SelectedClothingId(Clothing.Type.SHIRT);
        defaultInfo.baseClothingIds[1] = Clothing.SelectedClothingId(Clothing.Type.PANTS);
        defaultInfo.armor = new Clothing.ClothingComboDescriptor[0];
        defaultInfo.guns = new Gun.GunDescriptor[1];
        defaultInfo.guns[0] = Gun.DefaultDescriptor();

        // Saving the default means the next call takes the load path above instead of rebuilding
        // it.
        string serializedShareInfo = JsonUtility.ToJson(defaultInfo);
        if (!string.IsNullOrEmpty(serializedShareInfo)) {
            PlayerPrefs.SetString("highScoreInfo", serializedShareInfo);
        }
        MakeSnapshot(defaultInfo.headId, defaultInfo.baseClothingIds, defaultInfo.armor, defaultInfo.guns, defaultInfo.rank);
    }

    private void Update() {
    }

    private void makeSnapshot(string headId, string[] baseClothingIds, Clothing.ClothingComboDescriptor[] armor, Gun.GunDescriptor[] guns, int rank) {

        MakeSnapshot(headId, baseClothingIds, armor, guns, rank);
    }

    public void MakeSnapshot(string headId, string[] baseClothingIds, Clothing.ClothingComboDescriptor[] armor, Gun.GunDescriptor[] guns, int rank) {
        // Clears the previous body so that repeated snapshots do not stack characters under the
        // same parent.
        foreach (Transform t in bodyParent) {
            if(t != bodyParent) {
                Destroy(t.gameObject);
            }
        }

        lastRank = rank;
        Head head = Head.Create(headId);
        Body b = Body.Create(head.male);
        // The "Snapshot" trigger together with Pose 6 picks the animator state used for the
        // picture.
        b.GetComponentInChildren<Animator>().SetTrigger("Snapshot");
        int pose = 6;

        b.GetComponentInChildren<Animator>().SetInteger("Pose", pose);
        b.transform.SetParent(bodyParent);
        b.transform.localScale = bodyParent.localScale;
        b.transform.localPosition = Vector3.zero;
        b.transform.localRotation = bodyParent.rotation;
        b.RigHead(head);
        b.RigAimUpPivot();

        if (baseClothingIds != null) {
            foreach (string clothingId in baseClothingIds) {
                Clothing c = PrefabFactory.Instance().CreateClothingPrefab(clothingId).GetComponent<Clothing>();
                if (c != null) {
                    b.RigClothing(c, true, true);
                } 
            }
        }
            

        if (armor != null) {
            foreach (Clothing.ClothingComboDescriptor desc in armor) {
                if (desc != null && desc.clothingParts != null) {
                    // Only the first part of each armor combo that actually rigs is colorized.
                    // Later parts of the same combo pass false.
                    bool shouldColorize = true;
                    foreach (Clothing.ClothingDescriptor d in desc.clothingParts) {
                        Clothing c = PrefabFactory.Instance().CreateClothingPrefab(d.id).GetComponent<Clothing>();
                        if (c != null) {
                            c.type = desc.type;
                            b.RigClothing(c, shouldColorize, true);
                            shouldColorize = false;
                        }
                    }
                }
            }
        }

        if (guns != null) {
            List<Gun.GunDescriptor> gunDescs = new List<Gun.GunDescriptor>(guns);
            // Sorts nulls last, then by rarity from highest to lowest, then by type from highest
            // to lowest. With rarities 1 and 3, the rarity-3 gun comes first, and only that first
            // gun is rigged.
            gunDescs.Sort(delegate (Gun.GunDescriptor g1, Gun.GunDescriptor g2) {
                if (g1 == null && g2 == null) return 0;
                if (g1 == null) return 1;
                if (g2 == null) return -1;

                if (g1.rarity != g2.rarity) return g2.rarity.CompareTo(g1.rarity);
                if (g1.type != g2.type) return g2.type.CompareTo(g1.type);
                return 0;
            });

            if (gunDescs.Count > 0 && gunDescs[0] != null) {
                Gun g = Gun.CreateFromDescriptor(gunDescs[0]);
                if (g != null) {
                    b.RigGun(g);
                }
            }
        }

        // Turns on the plaque at index rank-1 and turns off all the others. Rank 3 enables index
        // 2, while rank 0 or rank 1000 matches no index, so every plaque is hidden.
        for (int i = 0; i < rankPlaqueImages.Length; i++) {
            rankPlaqueImages[i].SetActive(i == (rank - 1));
        }

        // Rank text stays blank for ranks below 1 and for the 1000 "no rank" value.
        if (rank < 1 || rank == 1000) {
            rankText.text = "";
        } else {
            rankText.text = Util.OrdinalSuffix(rank);
        }

        b.GetComponentInChildren<Head>().skipNormalStart = true;
        b.ShowShootingHead();

        StartCoroutine(WaitThenTakeSnapshot(b));
    }

    /// <summary>
    /// Waits for the end of the frame before moving the body onto the snapshot layer. It then waits
    /// 0.15 s so the pose can play before rendering.
    /// </summary>
    IEnumerator WaitThenTakeSnapshot(Body b) {
        yield return new WaitForEndOfFrame();
        Util.SetLayerRecursively(b.gameObject, LayerMask.NameToLayer("HighScoreSnapshot"));
        yield return new WaitForSeconds(0.15f);
        TakeSnapshot();


    }

    void TakeSnapshot() {
        // A manual Render fires OnPostRender on this camera's scripts, and that is where
        // ProcessSnapshot is expected to run.
        camera.Render();
    }

    public void ProcessSnapshot() {
        if (snapshotRenderTexture == null) {
            return;
        }

        if (snapshotTexture != null) {
            Destroy(snapshotTexture);
        }

        // ReadPixels copies from the active render texture. That is why the snapshot target is
        // made active first and cleared afterwards.
        snapshotTexture = new Texture2D(snapshotRenderTexture.width, snapshotRenderTexture.height, TextureFormat.ARGB32, false);
        RenderTexture.active = snapshotRenderTexture;
        snapshotTexture.ReadPixels(new Rect(0, 0, snapshotRenderTexture.width, snapshotRenderTexture.height), 0, 0, false);
        snapshotTexture.Apply();
        RenderTexture.active = null;

    }

    /// <summary>
    /// Remembers the prize entry and opens the share sheet; FinishedSharing unlocks it once the
    /// share completed.
    /// </summary>
    public void Share (ClothingPanelEntry e = null){
        prizeEntry = e;
        ShareSheet shareSheet = new ShareSheet();
        shareSheet.AttachImage(snapshotTexture);
        NPBinding.Sharing.ShowView(shareSheet, FinishedSharing);
    }

    void FinishedSharing(eShareResult _result) {
        Debug.Log("Finished sharing\n");
        Debug.Log("Share Result = " + _result);

        // The prize is unlocked only when the share reports COMPLETED and an entry was supplied to
        // Share.
        if (_result == eShareResult.COMPLETED && prizeEntry != null) {
            prizeEntry.Unlock();
            ConfirmationWindow.Instance().Open(Localizer.String("gr_1"));
        }
    }
}
