/*
 * Draws a floating name tag and health bar over a networked player and turns it to face the game
 * camera every frame. Start caches the camera and runs the SetNameTag coroutine. That coroutine
 * waits for a parent NetworkedPlayer, fills in the name and picks a style: AI and remote tags hide
 * their bars and fade with distance from the local player, while the local player's own tag stays
 * lit. Team data from MarkAsTeamMember can arrive before or after the coroutine, and the
 * isTagSetUp flag makes SetUpTeam apply it once both are present. Update then drives the bar
 * fills, the low-health blink, the randomly timed play-area culling and the distance fade.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon;
using System.Collections;

public class HealthBar : PunBehaviour {

	[SerializeField]
	private CanvasGroup canvasGroup;
	[SerializeField]
	private CanvasGroup healthCanvasGroup;
	[SerializeField]
	private Image healthBar;
	[SerializeField]
	private Image healthBarTarget;
	[SerializeField]
	private Image healthBarBackground;
	[SerializeField]
	private NetworkedPlayer networkedPlayer;
	[SerializeField]
	private Animator animator;
	[SerializeField]
	private AnimationCurve proximityCurve;
	[SerializeField]
	private Text playerName;
	[SerializeField]
	private Image teammateIcon;
	[SerializeField]
	private Text teammateNumber;

	private GameObject camera;
	private float defaultWidth;
	private bool blinking = false;
	private bool proximityFade = false;

	/// <summary>
	/// Distance range in world units for the proximity fade: at 3 or closer the tag is fully
	/// opaque, and at 7.5 or farther it fades to zero.
	/// </summary>
	private const float minProximity = 3;
	private const float maxProximity = 7.5f;

	/// <summary>
	/// -1 means not a team member; SetUpTeam acts only for numbers of 1 or more.
	/// </summary>
	private int teamMemberNumber = -1;
	private Color teamMemberColor;
	private bool isTagSetUp = false;
	/// <summary>
	/// Time.time of the next cull test; each interval is randomised so that many tags don't all
	/// test on the same frame.
	/// </summary>
	private float nextArCullCheck;
	/// <summary>
	/// The displayed fade value eases toward proximityAlphaTarget every frame, while the target
	/// itself changes only on proximity checks.
	/// </summary>
	private float proximityAlpha;
	private float proximityAlphaTarget;
	private float nextProximityCheck;
	private float proximity;
	/// <summary>
	/// Latched true once the local player is dead in deathmatch; nothing here resets it, so from
	/// then on Update skips culling and fading.
	/// </summary>
	private bool showAll = false;

	/// <summary>
	/// Applies the data at once if the tag is already built; otherwise SetNameTag applies it when
	/// it finishes, so call order doesn't matter.
	/// </summary>
	public void MarkAsTeamMember(int memberNumber, Color memberColor)
	{
		teamMemberNumber = memberNumber;
		teamMemberColor = memberColor;

		if(isTagSetUp)
		{
			SetUpTeam();
		}
	}

	/// <summary>
	/// Overrides the hidden-bar, fading style that SetNameTag gives remote tags: re-enables the
	/// bars, stops the fade, shows the coloured teammate icon with its number and makes the health
	/// group opaque.
	/// </summary>
	private void SetUpTeam()
	{
		if(teamMemberNumber >= 1)
		{
			playerName.color = new Color32(204, 255, 255, 255);
			proximityFade = false;

			healthBar.enabled = true;
			healthBarTarget.enabled = true;
			healthBarBackground.enabled = true;
			healthBar.gameObject.SetActive(true);
			healthBarBackground.gameObject.SetActive(true);
			teammateIcon.color = teamMemberColor;
			teammateNumber.text = teamMemberNumber.ToString();
			teammateIcon.gameObject.SetActive(true);
			healthCanvasGroup.alpha = 1;
		}
	}

	private void Start () 
	{
		// The camera may not exist yet; Update keeps retrying the lookup.
		if(GameCamera.Instance() != null)
		{
			camera = GameCamera.Instance().gameObject;
		}

		defaultWidth = healthCanvasGroup.transform.localScale.x;
		
		StartCoroutine(SetNameTag());
	}
	
	public void LowHealthDing()
	{
	}

	/// <summary>
	/// Reruns the tag setup when the master client changes; the rerun reapplies the style and then
	/// SetUpTeam.
	/// </summary>
	public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		StartCoroutine(SetNameTag());
	}
	
	private IEnumerator SetNameTag()
	{
		// Polls every 3 seconds until the tag sits under a NetworkedPlayer; until then isTagSetUp
		// stays false.
		while(GetComponentInParent<NetworkedPlayer>() == null)
		{
			yield return new WaitForSeconds(3);
		}

		NetworkedPlayer resolvedPlayer = GetComponentInParent<NetworkedPlayer>();

		if(resolvedPlayer != null)
		{
			if(resolvedPlayer is AIPlayer)
			{
				// AI names arrive later, so the coroutine waits until fakeName is non-empty.
				while(string.IsNullOrEmpty(((AIPlayer)resolvedPlayer).fakeName))
				{
					yield return new WaitForSeconds(3);
				}

				playerName.text = ((AIPlayer)resolvedPlayer).fakeName;
				// AI tags get the same style as remote players: the target bar is hidden, the tag
				// is raised to local y 3.55, the bars are disabled and the proximity fade is on.
				healthBarTarget.gameObject.SetActive(false);

				Vector3 p = transform.localPosition;
				transform.localPosition = new Vector3(p.x, 3.55f, p.z);
				proximityFade = true;
				healthBar.enabled = false;
				healthBarTarget.enabled = false;
				healthBarBackground.enabled = false;
			}
			else
			{
				// Falls back to an empty name if any link in the owner chain is missing, and
				// IsReady then reports false.
				if(resolvedPlayer != null && resolvedPlayer.photonView != null && resolvedPlayer.photonView.owner != null && !string.IsNullOrEmpty(resolvedPlayer.photonView.owner.name))
				{
					playerName.text = resolvedPlayer.photonView.owner.name;
				}
				else
				{
					playerName.text = string.Empty;
				}

				if(!resolvedPlayer.photonView.isMine)
				{
					healthBarTarget.gameObject.SetActive(false);
					Vector3 p = transform.localPosition;
					transform.localPosition = new Vector3(p.x, 3.55f, p.z);
					playerName.color = Color.white;
					proximityFade = true;
					healthBar.enabled = false;
					healthBarTarget.enabled = false;
					healthBarBackground.enabled = false;
				}
				else
				{
					Vector3 p = transform.localPosition;
					transform.localPosition = new Vector3(p.x, 3.55f, p.z);
					playerName.color = new Color32(204, 255, 255, 255);
					proximityFade = false;
				}
			}

			// Set before SetUpTeam so that later MarkAsTeamMember calls apply immediately.
			isTagSetUp = true;
			
			SetUpTeam();
		}
	}
	
	private void Update () 
	{
		if(camera == null)
		{
			if(GameCamera.Instance() != null)
			{
				camera = GameCamera.Instance().gameObject;
			}
		}

		// With no camera the tag is left untouched, including its fill and blink.
		if(camera == null)
		{
			return;
		}
		
		// A missing or dead player hides the whole tag and skips all the steps below.
		if (networkedPlayer == null || !networkedPlayer.IsAlive())
		{
			if(canvasGroup.alpha != 0)
			{
				Hide();
			}

			return;
		}

		// Billboards the tag by copying the camera's forward direction instead of aiming at the
		// camera's position.
		transform.rotation = Quaternion.LookRotation(camera.transform.forward, Vector3.up);

		if (healthBar != null)
		{
			healthBar.fillAmount = networkedPlayer.health / networkedPlayer.maxHealth;
		}

		if(healthBarTarget != null)
		{
			if(healthBarTarget.gameObject.activeSelf)
			{
				healthBarTarget.fillAmount = networkedPlayer.healthTarget / networkedPlayer.maxHealth;
			}
		}

		// At a quarter of max health or below the blink starts; the blinking flag makes the
		// animator bool change only on transitions.
		if(networkedPlayer.health / networkedPlayer.maxHealth <= 0.25f)
		{
			if(!blinking)
			{
				blinking = true;

				if (animator != null)
				{
					animator.SetBool("blink", true);
				}
			}
		}
		else
		{
			if(blinking)
			{
				blinking = false;

				if (animator != null)
				{
					animator.SetBool("blink", false);
				}
			}
		}

		if(showAll) return;

		// Once the local player has spawned and died in deathmatch, every tag shows its health
		// bars. canvasGroup alpha is left as the last cull test set it.
		if(MatchManager.Instance().gameType == GameType.DEATHMATCH && NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.hasSpawned && !NetworkedPlayer.myPlayer.IsAlive())
		{

			healthCanvasGroup.alpha = 1;
			healthBar.enabled = true;
			healthBarBackground.enabled = true;

			showAll = true;
		}
		else
		{
			if(Time.time >= nextArCullCheck)
			{
				// The cull result shows or hides the whole tag, and the next test is 0.1 to 0.4
				// seconds later.
				if(PlayAreaWall.Instance().ArCullTest(transform.position))
				{
					canvasGroup.alpha = 1;
				}
				else
				{
					canvasGroup.alpha = 0;
				}

				nextArCullCheck = Time.time + Random.Range(0.1f, 0.4f);
			}

			if(proximityFade)
			{
				if(Time.time >= nextProximityCheck)
				{
					if(NetworkedPlayer.myPlayer != null)
					{
						proximity = Vector3.Distance(transform.position, NetworkedPlayer.myPlayer.transform.position);

						if(proximity <= minProximity)
						{
							proximityAlphaTarget = 1f;
						}
						else if(proximity >= maxProximity)
						{
							proximityAlphaTarget = 0;
						}
						else
						{
							// Example: at 5.25 units InverseLerp gives 0.5, and the curve's value
							// at 0.5 becomes the target alpha.
							proximityAlphaTarget = proximityCurve.Evaluate( Mathf.InverseLerp(minProximity, maxProximity, proximity) );
						}
					}
					else
					{
						// With no local player, the tag fades out.
						proximityAlphaTarget = 0;
					}

					nextProximityCheck = Time.time + Random.Range(0.05f, 0.06f);
				}

				// The rate is 5 per second, so at 60 fps each frame closes about 8% of the
				// remaining gap to the target.
				proximityAlpha = Mathf.Lerp(proximityAlpha, proximityAlphaTarget, (1 / 0.2f) * Time.deltaTime);
				healthCanvasGroup.alpha = proximityAlpha;
			}
		}
	}
	
	public void Hide()
	{
		canvasGroup.alpha = 0;
	}

	public void Show()
	{
		canvasGroup.alpha = 1;
	}

	public bool IsReady()
	{
		// True once SetNameTag has written a non-empty name.
		return !string.IsNullOrEmpty(playerName.text);
	}
	
	public void IncreaseMaxHealth(float maxHealth)
	{
	}
}
