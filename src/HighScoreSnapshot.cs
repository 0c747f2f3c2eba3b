/*
 * Keeps the player's best-rank loadout (rank, head, base clothing, armor combos, guns) as JSON in
 * PlayerPrefs under "highScoreInfo" and rebuilds a posed character from it under bodyParent for a
 * one-off camera render. On Start it loads that record; if none can be parsed, it saves and uses a
 * rank-1000 default built from the current head, shirt, pants and default gun. MakeSnapshot
 * replaces the previous body, rigs the loadout, sets pose and rank plaque, then a coroutine
 * renders the camera after a short delay. ProcessSnapshot has to run after that render: it copies
 * snapshotRenderTexture into a Texture2D that the renderers display and that Share attaches to the
 * native share sheet.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.IO;
using UnityEngine.UI;
using System.Collections.Generic;

using VoxelBusters.NativePlugins;

public class HighScoreSnapshot : MonoBehaviour {

	[SerializeField] private Camera camera;
	[SerializeField] private MeshRenderer[] snapshotRenderers;
	[SerializeField] private Image snapshotImage;
	[SerializeField] private Transform bodyParent;
	[SerializeField] private RenderTexture snapshotRenderTexture;
	[SerializeField] private MenuMatchOverMP mmo;
	[SerializeField] private Text rankText;
	[SerializeField] private GameObject[] rankPlaqueImages;
	[SerializeField] private Image frame;


	private Texture2D snapshotTexture;
	/// <summary>
	/// Starts at 1000, the rank the default record uses and the rank text shows as blank; it is
	/// updated when a record loads and on each SaveInfo that serializes.
	/// </summary>
	public static int highestRank = 1000;

	private static HighScoreSnapshot _instance;

	private int lastRank;

	private ClothingPanelEntry prizeEntry;

	public HighScoreSnapshot() {

	}

	void Awake(){
		// The last instance to wake is the one Instance() returns, and DontDestroyOnLoad keeps it
		// across scene loads.
		_instance = this;
		DontDestroyOnLoad(gameObject);

	}

	public static HighScoreSnapshot Instance(){
		return _instance;
	}

	void Start(){
		MakeHighestSnapshot();
	}

	public void MakeHighestSnapshot(){
		string s;
		HighScoreInfo info;
		// Falls through to the default record when the key is missing, the stored string is empty,
		// or parsing yields null.
		if(PlayerPrefs.HasKey("highScoreInfo")){
			s = PlayerPrefs.GetString("highScoreInfo");
			if(!string.IsNullOrEmpty(s)){
				info = JsonUtility.FromJson<HighScoreInfo>(s);
				if(info != null) {
					highestRank = info.rank;
					makeSnapshot(info.headId, info.baseClothingIds, info.armor, info.guns, info.rank);
					return;
				}
			}
		}
		// The default is built from whatever is selected now and then saved, so later launches
		// load it instead of rebuilding it.
		info = new HighScoreInfo();
		info.rank = 1000;
		info.headId = Head.SelectedHeadId();
		info.baseClothingIds = new string[]{Clothing.SelectedClothingId(Clothing.Type.SHIRT), Clothing.SelectedClothingId(Clothing.Type.PANTS)};
		info.armor = new Clothing.ClothingComboDescriptor[]{};
		info.guns = new Gun.GunDescriptor[]{Gun.DefaultDescriptor()};
		
		s = JsonUtility.ToJson(info);
		if(!string.IsNullOrEmpty(s)){
			PlayerPrefs.SetString("highScoreInfo", s);
		}
		MakeSnapshot(info.headId, info.baseClothingIds, info.armor, info.guns, info.rank);
	}

	void Update(){
	}

	public void SaveInfo(string headId, string[] baseClothingIds, Clothing.ClothingComboDescriptor[] armor, 
		Gun.GunDescriptor[] guns, int rank){
		
		HighScoreInfo info = new HighScoreInfo();
		info.rank = rank;
		info.headId = headId;
		info.baseClothingIds = baseClothingIds;
		info.armor = armor;
		info.guns = guns;
		// No rank comparison is made here: the stored record is overwritten with whatever is
		// passed, and highestRank changes only if serialization produced text.
		string s = JsonUtility.ToJson(info);
		if(!string.IsNullOrEmpty(s)){
			PlayerPrefs.SetString("highScoreInfo", s);
		
			highestRank = info.rank;
		}
	}

	private void makeSnapshot(string headId, string[] baseClothingIds, Clothing.ClothingComboDescriptor[] armor, 
		Gun.GunDescriptor[] guns, int rank){
		MakeSnapshot(headId, baseClothingIds, armor, guns, rank);
	}

	public void MakeSnapshot(string headId, string[] baseClothingIds,Clothing.ClothingComboDescriptor[] armor,
	   Gun.GunDescriptor[] guns, int rank){

		// Destroy is deferred to the end of the frame, so removing the previous body while
		// iterating bodyParent's children does not disturb the loop.
		foreach(Transform t in bodyParent){
			if(t != bodyParent){
				Destroy(t.gameObject);
			}
		}

		lastRank = rank;

		Head h = Head.Create(headId);
		Body b = Body.Create(h.male);
		b.GetComponentInChildren<Animator>().SetTrigger("Snapshot");
		// Maps rank to a pose from 0 to 5. InverseLerp(10, 1, rank) is 0 at rank 10 or worse and 1
		// at rank 1; e.g. rank 3 gives 7/9 ≈ 0.78, ×5 ≈ 3.89, which rounds to pose 4, while rank
		// 1000 gives pose 0.
		int pose = Mathf.RoundToInt(Mathf.Lerp(0,5,Mathf.Clamp01(Mathf.InverseLerp(10, 1, rank))));
		b.GetComponentInChildren<Animator>().SetInteger("Pose", pose);
		// Reparents the body, then resets local scale, position and rotation so it sits exactly at
		// bodyParent's origin.
		b.transform.SetParent(bodyParent);
		b.transform.localScale = Vector3.one;
		b.transform.localPosition = Vector3.zero;
		b.transform.localRotation = Quaternion.identity;
		b.RigHead(h);
		b.RigAimUpPivot();

		if(baseClothingIds != null){
			foreach(string id in baseClothingIds){
				Clothing c = PrefabFactory.Instance().CreateClothingPrefab(id).GetComponent<Clothing>();
				if(c != null){
					b.RigClothing(c);
				}
			}
		}

		if(armor != null){
			foreach(Clothing.ClothingComboDescriptor ccd in armor){
				if(ccd != null){
				if(ccd.clothingParts != null){
					// Only the first part of each combo is rigged with first = true, and every
					// part takes the combo's type in place of its own.
					bool first = true;
					foreach(Clothing.ClothingDescriptor cd in ccd.clothingParts){
					

						Clothing c = PrefabFactory.Instance().CreateClothingPrefab(cd.id).GetComponent<Clothing>();
						if(c != null){
							c.type = ccd.type;
							b.RigClothing(c, first);
							first = false;
						}
					}
				}
				}
			}
		}

		if(guns != null){
			// Sorting works on a copy, so the caller's array keeps its order. Nulls go last, then
			// higher rarity first, then higher type; only the top gun is rigged.
			List<Gun.GunDescriptor> gunList = new List<Gun.GunDescriptor>(guns);
			gunList.Sort(delegate(Gun.GunDescriptor g1, Gun.GunDescriptor g2) {
				if(g1 == null && g2 == null) return 0;
				if(g1 == null && g2 != null) return 1;
				if(g1 != null && g2 == null) return -1;
				if(g1.rarity > g2.rarity) return -1;
				if(g1.rarity < g2.rarity) return 1;
				if(g1.type > g2.type) return -1;
				if(g1.type < g2.type) return 1;
				return 0;
			});

			if(gunList.Count > 0 && gunList[0] != null){
				Gun g = Gun.CreateFromDescriptor(gunList[0]);
				if(g != null){
					b.RigGun(g);
				}
			}
		}

		// plaque
		for(int i = 0; i < rankPlaqueImages.Length; i++){
			// The plaque index is rank - 1, so rank 1 shows plaque 0, and ranks below 1 or above
			// the plaque count show none.
			rankPlaqueImages[i].SetActive(i == rank-1);
		}

		// 1000 is the default record's rank, so it gets no ordinal text, and neither do ranks
		// below 1.
		if(rank < 1 || rank == 1000){
			rankText.text = string.Empty;
		}
		else {
			rankText.text = Util.OrdinalSuffix(rank);
		}

		// Only ranks 1 to 3 reach pose 4 or 5 (rank 4 gives 3.33, which rounds to 3); for those
		// poses the head skips its normal start.
		if(pose >= 4){
			b.GetComponentInChildren<Head>().skipNormalStart = true;
		}

		b.ShowShootingHead();

		StartCoroutine(WaitThenTakeSnapshot(b));
	}

	private IEnumerator WaitThenTakeSnapshot(Body b){
		// Waits for the end of the frame before moving the body and its children onto the
		// HighScoreSnapshot layer, then waits 0.15 s more before rendering.
		yield return new WaitForEndOfFrame();
		Util.SetLayerRecursively(b.gameObject, LayerMask.NameToLayer("HighScoreSnapshot"));

		yield return new WaitForSeconds(0.15f);
		TakeSnapshot ();
	}

	void TakeSnapshot(){
		// Renders once on demand; nothing here reads the result, so ProcessSnapshot has to be
		// called afterward.
		camera.Render();

	}
	public void ProcessSnapshot(){

		if(snapshotRenderTexture == null) return;

		// The previous texture is destroyed before a new one is allocated, so repeated snapshots
		// do not pile up textures.
		if(snapshotTexture != null) Destroy(snapshotTexture);
		snapshotTexture = new Texture2D(snapshotRenderTexture.width, snapshotRenderTexture.height, TextureFormat.ARGB32, false);

		// ReadPixels reads from the active render texture, so it is set for the copy and cleared
		// afterward; Apply uploads the read pixels.
		RenderTexture.active = snapshotRenderTexture;
		snapshotTexture.ReadPixels(new Rect(0, 0, snapshotRenderTexture.width, snapshotRenderTexture.height), 0, 0);
		snapshotTexture.Apply();
		RenderTexture.active = null;

		for(int i = 0; i < snapshotRenderers.Length; i++){
			snapshotRenderers[i].gameObject.SetActive(true);
			// .material gives each renderer its own material instance, so the shared material is
			// left unchanged.
			snapshotRenderers[i].material.mainTexture = snapshotTexture;
		}

		mmo.ShowPictureButton();
	}

	public void Share(ClothingPanelEntry e = null){
		// Stored so the share callback knows what to unlock; null means sharing gives no prize.
		// snapshotTexture stays null until ProcessSnapshot has run.
		prizeEntry = e;
		ShareSheet shareSheet = new ShareSheet();
		shareSheet.AttachImage(snapshotTexture);
		NPBinding.Sharing.ShowView(shareSheet, FinishedSharing);

	}

	private void FinishedSharing(eShareResult _result)
	{
		Debug.Log("Finished sharing\n");
		Debug.Log("Share Result = " + _result);

		// Only a completed share unlocks the prize; any other result is just logged.
		if(_result == eShareResult.COMPLETED && prizeEntry != null){
			prizeEntry.Unlock();
			ConfirmationWindow.Instance().Open(Localizer.String("gr_1"));
		}
		
	}

	/// <summary>
	/// Serializable and public fields are what JsonUtility needs to write and read this record.
	/// </summary>
	[System.Serializable]
	public class HighScoreInfo {
		public int rank;
		public string headId;
		public string[] baseClothingIds;
		public Clothing.ClothingComboDescriptor[] armor;
		public Gun.GunDescriptor[] guns;
	}

}
