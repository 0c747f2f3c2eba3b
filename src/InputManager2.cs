/*
 * Twin-thumbstick input that works in normalized screen coordinates. A touch that starts on the
 * left half drives movement and one on the right half drives attack, and each side is owned by one
 * finger index until release. Drags are clamped to 0.088 of the screen from their start. The thumb
 * images follow the finger through the canvas camera and, on release, go back to fixed rest
 * positions at half opacity. Lifting a dragged attack finger stores its offset in fireInput, which
 * Fire hands out once. State is static, and only MoveInput2 and AttackInput2 respect Freeze.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputManager2 : MonoBehaviour {

	[SerializeField] private Image leftThumbImage;
	[SerializeField] private Image leftOrigin;

	[SerializeField] private Image rightThumbImage;
	[SerializeField] private Image rightOrigin;

	[SerializeField] private Canvas uiCanvas;

	private int moveIndex = -1;
	static private Vector2 moveStart;
	static private Vector2 curMove;

	private int attackIndex = -1;
	static private Vector2 attackStart;
	static private Vector2 curAttack;
	/// <summary>
	/// Holds the attack offset from the last release until Fire consumes it or Reset clears it. Its
	/// length is at most 0.088 because it comes from the clamped drag.
	/// </summary>
	public static Vector2 fireInput;

	static private InputManager2 inputManager2;

	private static bool freeze;
	public static InputManager2 Instance(){
		return inputManager2;
	}
	
	void OnEnable(){
		EasyTouch.On_TouchStart += OnTouchStart;
		EasyTouch.On_Swipe += OnTouchMove;
		EasyTouch.On_TouchUp += OnTouchEnd;
	}
	
	void OnDisable(){
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_Swipe -= OnTouchMove;
		EasyTouch.On_TouchUp -= OnTouchEnd;
		// Frees both sides and puts the thumbs back at rest, as at start; also drops any fire that has not been consumed.
		Reset();
	}
	
	void OnDestroy(){
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_Swipe -= OnTouchMove;
		EasyTouch.On_TouchUp -= OnTouchEnd;
		
	}

	void Awake () {
		inputManager2 = this;
	}
	
	void Start () {
		Reset ();
	}
	
	public void Reset(){
		fireInput = Vector2.zero;
		attackStart = Vector2.zero;
		moveStart = Vector2.zero;
		curMove = Vector2.zero;
		curAttack = Vector2.zero;
		moveIndex = -1;
		attackIndex = -1;
		
		
		// Fixed world positions form the rest layout, and OnTouchEnd uses the same values for each
		// side; half alpha marks an idle stick.
		leftThumbImage.transform.position = new Vector3(225,-130,0);
		leftOrigin.transform.position = new Vector3(160,-130,0);
		leftThumbImage.color = new Color(1f, 1f, 1f, 0.5f);
		
		rightThumbImage.transform.position = new Vector3(-225,-130,0);
		rightOrigin.transform.position = new Vector3(-160,-130,0);
		rightThumbImage.color = new Color(1f, 1f, 1f, 0.5f);
		
	}
	
	void OnTouchStart(Gesture g){
		Vector2 pos = g.NormalizedPosition();
		
		// moving input
		if(pos.x < 0.5f && moveIndex == -1){
			moveStart = curMove = pos;
			moveIndex = g.fingerIndex;
			
			// Full opacity marks an active stick. Normalized coordinates times the pixelRect size
			// give pixels, e.g. (0.25, 0.5) on 1920×1080 is (480, 540), which the canvas camera
			// turns into world space.
			leftThumbImage.color = Color.white;
			// outer circle in new position
			leftOrigin.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint(new Vector3(moveStart.x*uiCanvas.pixelRect.width, moveStart.y*uiCanvas.pixelRect.height, leftThumbImage.transform.position.z));
			leftThumbImage.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint(new Vector3(curMove.x*uiCanvas.pixelRect.width, curMove.y*uiCanvas.pixelRect.height, leftThumbImage.transform.position.z));
			
		}
		
		// attacking input
		else if(pos.x >= 0.5f && attackIndex == -1){
			attackStart = curAttack = pos;
			attackIndex = g.fingerIndex;
			
			rightThumbImage.color = Color.white;
			
			rightOrigin.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint(new Vector3(attackStart.x*uiCanvas.pixelRect.width, attackStart.y*uiCanvas.pixelRect.height, leftThumbImage.transform.position.z));
			rightThumbImage.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint(new Vector3(curAttack.x*uiCanvas.pixelRect.width, curAttack.y*uiCanvas.pixelRect.height, leftThumbImage.transform.position.z));
			
		}
	}
	
	void OnTouchMove(Gesture g){
		// The drag limit in normalized screen units, applied to both sides.
		float maxDrag = 0.088f;
		Vector2 pos = g.NormalizedPosition();
		
		// moving input
		if(g.fingerIndex == moveIndex){
			curMove = pos;
			
			float dist = Vector2.Distance(moveStart, curMove);
			// Beyond the limit, the point is pulled back in the same direction. Start (0.2, 0.3)
			// and touch (0.3, 0.3) give distance 0.1 and offset (0.1, 0) × 0.88 = (0.088, 0), so
			// curMove becomes (0.288, 0.3).
			if(dist > maxDrag){
				Vector2 offset = curMove-moveStart;
				offset *= maxDrag/dist;
				curMove = moveStart + offset;
			}
			
			leftThumbImage.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint(new Vector3(curMove.x*uiCanvas.pixelRect.width, curMove.y*uiCanvas.pixelRect.height, leftThumbImage.transform.position.z));
		}
		
		// attacking input
		else if(g.fingerIndex == attackIndex){
			curAttack = pos;
			
			float dist = Vector2.Distance(attackStart, curAttack);
			if(dist > maxDrag){
				Vector2 offset = curAttack-attackStart;
				offset *= maxDrag/dist;
				curAttack = attackStart + offset;
			}
			
			rightThumbImage.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint(new Vector3(curAttack.x*uiCanvas.pixelRect.width, curAttack.y*uiCanvas.pixelRect.height, leftThumbImage.transform.position.z));
		}
	}
	
	public void OnTouchEnd(Gesture g){
		if(g.fingerIndex == moveIndex){
			moveIndex = -1;
			moveStart = curMove = Vector2.zero;
			
			leftThumbImage.transform.position = new Vector3(225,-130,0);
			leftOrigin.transform.position = new Vector3(160,-130,0);
			leftThumbImage.color = new Color(1f, 1f, 1f, 0.5f);
		}
		else if(g.fingerIndex == attackIndex){
			attackIndex = -1;
			// A tap without a drag leaves fireInput as it is, so an earlier unconsumed fire
			// survives; a drag overwrites it.
			if(attackStart != curAttack){
				fireInput = curAttack-attackStart;
			}
			attackStart = curAttack = Vector2.zero;
			
			rightThumbImage.transform.position = new Vector3(-225,-130,0);
			rightOrigin.transform.position = new Vector3(-160,-130,0);
			rightThumbImage.color = new Color(1f, 1f, 1f, 0.5f);
		}
	}
	
	public static Vector2 MoveInput(){
		// The raw clamped offset, 0 to 0.088 long, which Freeze does not affect.
		return curMove - moveStart;
	}
	
	public static Vector2 AttackInput(){
		// Direction only; with no drag, the zero vector normalizes to zero.
		return (curAttack-attackStart).normalized;
	}
	
	public static Vector2 Fire(){
		// Returns the stored offset once and clears it, so a second call before the next release
		// returns zero.
		if(fireInput != Vector2.zero){
			Vector2 temp = fireInput;
			fireInput = Vector2.zero;
			return temp;
		}
		else return Vector2.zero;
	}

	public static Vector2 MoveInput2(){

		// Touches are still tracked while frozen, and Fire ignores the flag.
		if(freeze) return Vector2.zero;

		return curMove - moveStart;
	}
	
	public static Vector2 AttackInput2(){

		if(freeze) return Vector2.zero;

		return (curAttack-attackStart).normalized;
	}


	public static void Freeze(){
		freeze = true;
	}

	public static void Unfreeze(){
		freeze = false;
	}
}
