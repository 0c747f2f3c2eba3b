/*
 * Turns touches into two virtual thumbsticks. A touch that starts on the left half of the screen
 * drives movement and one on the right half drives attack, and each side stays owned by one finger
 * index until that finger lifts. EasyTouch events update normalized and pixel positions and place
 * the origin and thumb widgets on the canvas, keeping each thumb within thumbUiRadius of its
 * origin. The static MoveInput and AttackInput project the start and current pixel points onto the
 * y = 0 plane through the main camera and return the offset on that plane. Positions and the
 * freeze flag are static and shared by all callers.
 */
using UnityEngine;

public class InputManager : MonoBehaviour {

	[SerializeField] private GameObject leftThumb;
	[SerializeField] private GameObject leftOrigin;
	
	[SerializeField] private GameObject rightThumb;
	[SerializeField] private GameObject rightOrigin;

	[SerializeField] private Transform canvasOrigin;
	[SerializeField] private Transform canvasRight;
	[SerializeField] private Transform canvasTop;

	/// <summary>
	/// -1 means no finger owns the movement side; any other value is the EasyTouch finger index
	/// that claimed it.
	/// </summary>
	private int moveIndex = -1;
	static private Vector2 moveStart;
	static private Vector2 curMove;

	private int attackIndex = -1;
	static private Vector2 attackStart;
	static private Vector2 curAttack;

	/// <summary>
	/// SetScreenPos compares this against a distance between transform positions, so it is measured
	/// in world units.
	/// </summary>
	private const float thumbUiRadius = 50;

	static private InputManager inputManager;

	private float rightThumbAngle;
	private Vector3 rightThumbVector;
	private float leftThumbAngle;
	private Vector3 leftThumbVector;

	private static Vector3 moveStart_screen;
	private static Vector3 attackStart_screen;
	private static Vector3 curMove_screen;
	private static Vector3 curAttack_screen;

	private static bool freeze;

	private Vector3 constraintVector;

	public static InputManager Instance(){
		return inputManager;
	}

	void OnEnable(){
		// Each subscription has a matching removal in OnDisable and in OnDestroy; removing a
		// handler that was already removed does nothing.
		EasyTouch.On_TouchStart += OnTouchStart;
		EasyTouch.On_Swipe += OnTouchMove;
		EasyTouch.On_TouchUp += OnTouchEnd;
	}

	void OnDisable(){
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_Swipe -= OnTouchMove;
		EasyTouch.On_TouchUp -= OnTouchEnd;
		// Frees both sides as at start and hides the thumbs, so a drag interrupted by disabling does not persist.
		Reset();
		leftOrigin.SetActive(false);
		leftThumb.SetActive(false);
		rightOrigin.SetActive(false);
		rightThumb.SetActive(false);
	}
	
	void OnDestroy(){
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_Swipe -= OnTouchMove;
		EasyTouch.On_TouchUp -= OnTouchEnd;
		
	}

	void Awake () {
		inputManager = this;
	}

	void Start () {
		Reset ();
	}

	public void Reset(){
		attackStart = Vector2.zero;
		moveStart = Vector2.zero;
		curMove = Vector2.zero;
		curAttack = Vector2.zero;
		// With the pixel points zeroed, both rays are identical, so MoveInput and AttackInput
		// return zero while idle.
		moveStart_screen = curMove_screen = attackStart_screen = curAttack_screen = Vector2.zero;
		moveIndex = -1;
		attackIndex = -1;
	}
	
	void OnTouchStart(Gesture g){
		Vector2 pos = g.NormalizedPosition();

		// onscreen coordinate system screenwise is (0,0) bottom left to (1,1) upper right

		// moving input
		if(pos.x < 0.5f && moveIndex == -1){
			// A touch claims movement only if it starts left of centre while the side is free. A
			// second left touch is ignored even if the right side is free: x = 0.3 with moveIndex
			// taken matches neither branch.
			moveStart_screen = curMove_screen = g.position;
			moveStart = curMove = pos;
			moveIndex = g.fingerIndex;

			leftOrigin.SetActive(true);
			leftThumb.SetActive(true);
			SetScreenPos(leftOrigin.transform, moveStart);
			SetScreenPos(leftThumb.transform, curMove, leftOrigin.transform, thumbUiRadius);
		}

		// attacking input
		else if(pos.x >= 0.5f && attackIndex == -1){

			// The right half claims the same way, and x exactly 0.5 counts as right.
			attackStart_screen = curAttack_screen = g.position;
			attackStart = curAttack = pos;
			attackIndex = g.fingerIndex;

			rightOrigin.SetActive(true);
			rightThumb.SetActive(true);
			SetScreenPos(rightOrigin.transform, attackStart);
			SetScreenPos(rightThumb.transform, curAttack, rightOrigin.transform, thumbUiRadius);
		}
	}

	void OnTouchMove(Gesture g){
		Vector2 pos = g.NormalizedPosition();

		// moving input
		if(g.fingerIndex == moveIndex){
			// Moves are routed by finger index, not by screen half, so a movement finger dragged
			// past centre still steers movement.
			curMove_screen = g.position;
			curMove = pos;
			SetScreenPos(leftThumb.transform, curMove, leftOrigin.transform, thumbUiRadius);

			
		}

		// attacking input
		else if(g.fingerIndex == attackIndex){
			curAttack_screen = g.position;
			curAttack = pos;
			SetScreenPos(rightThumb.transform, curAttack, rightOrigin.transform, thumbUiRadius);
		}
	}

	void SetScreenPos(Transform t, Vector2 pos, Transform constraintTransform = null, float constraintRadius = 0){
		// A linear map from normalized screen coordinates to canvas local space using three
		// anchors; for example, (0.5, 0.5) lands halfway along origin→right plus halfway along
		// origin→top.
		t.localPosition = canvasOrigin.localPosition + (canvasRight.localPosition - canvasOrigin.localPosition) * pos.x 
			+ (canvasTop.localPosition-canvasOrigin.localPosition) * pos.y;
		if(constraintTransform != null){
			// The clamp works in world space after the local placement. A thumb farther than the
			// radius from its origin is pulled back onto that circle in the same direction.
			constraintVector = t.position - constraintTransform.position;
			if(constraintVector.magnitude > constraintRadius){
				t.position = constraintTransform.position + constraintVector.normalized*constraintRadius;
			}
		}
	}

	public void OnTouchEnd(Gesture g){
		// Lifting a finger that owns neither side changes nothing.
		if(g.fingerIndex == moveIndex){
			moveIndex = -1;
			moveStart = curMove = Vector2.zero;
			moveStart_screen = curMove_screen = Vector2.zero;

			leftOrigin.SetActive(false);
			leftThumb.SetActive(false);
		}
		else if(g.fingerIndex == attackIndex){
			attackIndex = -1;
			attackStart = curAttack = Vector2.zero;
			attackStart_screen = curAttack_screen = Vector2.zero;

			rightOrigin.SetActive(false);
			rightThumb.SetActive(false);
		}
	}

	public static Vector2 MoveInput(){

		// Freeze only zeroes the reading. Touches keep being tracked, so after unfreezing mid-drag
		// the current drag is returned at once.
		if(freeze) return Vector2.zero;

		Plane p = new Plane(Vector3.up, Vector3.zero);

		// In AR mode the camera's local position goes through ArCoreCameraScaler.TransformPoint
		// for the raycasts, then back through InverseTransformPoint before returning.
		if(GameController.arMode){
			Camera.main.transform.localPosition = ArCoreCameraScaler.TransformPoint(Camera.main.transform.localPosition);
		}

		Vector3 startPoint;
		Vector3 currentPoint;
		float f;

		// Both rays hit the horizontal plane through the world origin, and the result is the
		// difference of the hits on x and z; e.g. hits at (1,0,2) and (3,0,1) give (2, -1).
		Ray r = Camera.main.ScreenPointToRay(moveStart_screen);
		p.Raycast(r, out f);
		startPoint = r.GetPoint(f);

		r = Camera.main.ScreenPointToRay(curMove_screen);
		p.Raycast(r, out f);
		currentPoint = r.GetPoint(f);

		if(GameController.arMode){
			Camera.main.transform.localPosition = ArCoreCameraScaler.InverseTransformPoint(Camera.main.transform.localPosition);
		}

		return new Vector2(currentPoint.x - startPoint.x, currentPoint.z - startPoint.z);

	}

	public static Vector2 AttackInput(){

		if(freeze) return Vector2.zero;

		// Same projection as MoveInput, using the attack side's pixel points.
		Plane p = new Plane(Vector3.up, Vector3.zero);

		if(GameController.arMode){
			Camera.main.transform.localPosition = ArCoreCameraScaler.TransformPoint(Camera.main.transform.localPosition);
		}

		Vector3 startPoint;
		Vector3 currentPoint;
		float f;

		Ray r = Camera.main.ScreenPointToRay(attackStart_screen);
		p.Raycast(r, out f);
		startPoint = r.GetPoint(f);
		
		r = Camera.main.ScreenPointToRay(curAttack_screen);
		p.Raycast(r, out f);
		currentPoint = r.GetPoint(f);

		if(GameController.arMode){
			Camera.main.transform.localPosition = ArCoreCameraScaler.InverseTransformPoint(Camera.main.transform.localPosition);
		}

		return new Vector2(currentPoint.x - startPoint.x, currentPoint.z - startPoint.z);
		
	}

	public static void Freeze(){
		freeze = true;
	}

	public static void Unfreeze(){
		freeze = false;
	}
}
