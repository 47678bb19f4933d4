/*
 * Aims a scoped camera by turning mouse movement, touch drags on the on-screen joystick or fire
 * button, and gyro rotation into yaw (rotationX) and pitch (rotationY) in degrees, applied on top
 * of the rotation the object had at Start. Each input adds into rotationAccumulation, which is
 * added to both the rotation and desiredPosition and then decays. A spring-damper pulls the
 * rotation back toward desiredPosition, so Recoil (which moves only the rotation) springs back
 * while AddRotation (which moves both) stays. Awake stores the instance in a static singleton used
 * by the static Recoil, AddRotation, Death, SetGyro and SetSensitivity. Sensitivity and the gyro
 * choice are read from and written to JEDataAccess.
 */
using UnityEngine;
using Assets.Scripts.System.Security;
public class SniperMouse : MonoBehaviour {

public bool useSpeedMultiplier;
/// <summary>
/// Scales joystick and fire-button drag speed by its magnitude; with these keys a magnitude of 0
/// gives 0.5, 0.5 gives 1.0 and 1 or more gives 1.5.
/// </summary>
public AnimationCurve speedMultiplierBasedOnDistance = new AnimationCurve(new Keyframe(0,.5f),new Keyframe(1,1.5f));
public bool accelerometerControls;
public bool accumulateMovement;
	
/// <summary>
/// Degrees per second added to yaw and pitch each frame after Death.
/// </summary>
public Vector2 deathRotationSpeed = new Vector2(-25,-25);

/// <summary>
/// Gyro input is multiplied by this while a finger is on the joystick, so 0.5 halves it.
/// </summary>
public float gyroReductionOnTouch = 0.5f;

public enum RotationAxes {
	MouseXAndY = 0,
	MouseX = 1,
	MouseY = 2
}
public RotationAxes axes = RotationAxes.MouseXAndY;
public float gyroBaseModifier = 10;
public float inputSensitivity = 1;
public float RotationY {
	get {
		return rotationY;
	}
}
public float RotationX {
	get {
		return rotationX;
	}
}

Vector2 desiredPosition = Vector2.zero;
Vector2 cameraVelocity = Vector2.zero;
// Property to calculate frame rotation
Vector2 frameDelta = Vector2.zero;
public Vector2 FrameDelta {
	get {
		return frameDelta;
	}
}

/// <summary>
/// Pending rotation in degrees from input; it is added each frame and then decays, so one flick
/// keeps turning the view over several frames.
/// </summary>
Vector2 rotationAccumulation = new Vector2(0,0);

private float baseShiftSensitivity = 0.77f;

public float sensitivityX = 15F;
public float sensitivityY = 15F;

float rotationX = 0F;
float rotationY = 0F;

public float shakeOnDeathIntensitiy = 2;
public float shakeOnDeathLength = 1;

public float minimumX = -360F;
public float maximumX = 360F;

public float minimumY = -60F;
public float maximumY = 60F;

public float sensitivty = 1;
public float Stiffness = 40;
public float Damping = 400;
public float Mass = 100;

public static UIJoystick touchController;

public bool firstTouch = true;
bool firstTouchFireButton = true;

/// <summary>
/// Moves only the actual rotation and not desiredPosition, so the spring in Update pulls the view
/// back to where it was aimed.
/// </summary>
public static void Recoil(float amount, float side) {
	if (singleton != null) {
		singleton.rotationY += amount;
		singleton.rotationX += side;
	}
}


/// <summary>
/// Moves the aim point and the rotation together, so the spring leaves the change in place.
/// </summary>
public static void AddRotation(float x, float y) {
	if (singleton != null) {
		singleton.desiredPosition.y += y;
		singleton.desiredPosition.x += x;
		singleton.rotationY += y;
		singleton.rotationX += x;
	}
}
public static SniperMouse Singleton {
	get {
		return singleton;
	}
}
Quaternion originalRotation;

protected static SniperMouse singleton;

Vector2 intialTouchDelta;
Vector2 intialTouchDeltaFireButton;
public static bool useTouch = false;

/// <summary>
/// Lowering minimumY to at most -170 lets the death spin pitch far past the normal lower limit.
/// </summary>
public static void Death() {
	singleton.dead = true;
	singleton.minimumY = Mathf.Min(-170,singleton.minimumY);
}

bool dead = false;
#region Gyro work
public JEGyroController gyroController;
Vector3 baseGyro = Vector3.zero;

/// <summary>
/// On first use it attaches the gyro and records its start angles. Each frame it adds the gyro
/// change, scaled by the sensitivity factors and Time.deltaTime, into rotationAccumulation.
/// </summary>
public void AccelerometerControl(){
	if(gyroController == null) {
		Debug.LogError("No JEGyroController found");
		return;
	}
	if(!gyroController.GyroActive){
		gyroController.AttachGyro();
		baseGyro = gyroController.transform.localEulerAngles;
	}
	Vector2 speedModifier = Vector2.one;
	if(touchController != null) {
		if(touchController.IsFingerDown()) {
			speedModifier *= gyroReductionOnTouch;
		}
	}
	rotationAccumulation.x += gyroController.xChange * gyroBaseModifier * sensitivty * baseShiftSensitivity * inputSensitivity * Time.deltaTime *speedModifier.x;
	rotationAccumulation.y += gyroController.yChange * gyroBaseModifier * sensitivty * baseShiftSensitivity * inputSensitivity * Time.deltaTime *speedModifier.y;
}
float AccelerometerUpdateInterval  = 1.0f / 60.0f;

float LowPassKernelWidthInSeconds  = 1.0f;

float LowPassFilterFactor;

Vector3 lowPassValue = Vector3.zero;

private Vector3 accBase= Vector3.zero;
private Quaternion rotBase= Quaternion.identity;
Vector3 LowPassFilterAccelerometer()
{
	Quaternion rot = Quaternion.identity;
	rot = Input.gyro.attitude;
	if (firstAccEntry) {
		accBase = Input.gyro.rotationRate;
		firstAccEntry = false;
	}
	return Input.gyro.rotationRateUnbiased - accBase;
	
}
[HideInInspector]
public bool firstAccEntry = true;
/// <summary>
/// All later rotations are composed onto originalRotation, so it must be captured before the first
/// Update.
/// </summary>
void Start() {
	lowPassValue = Input.acceleration;
	LowPassFilterFactor = AccelerometerUpdateInterval / LowPassKernelWidthInSeconds;
	originalRotation = transform.localRotation;
}

private static Quaternion ConvertRotation(Quaternion q)
{
  return new Quaternion(q.x, q.y, -q.z, -q.w); // flip z and w.

}
#endregion
void Update(){
	// With mouse aiming, the cursor is hidden and locked while playing and released while the game
	// is paused.
	if(SniperScope.instance != null && !SniperScope.instance.useTouch) {
		if(!JEEnginePause.SystemPaused) {
			Cursor.visible = false;
			Screen.lockCursor = true;
		}else{
			Cursor.visible = true;
			Screen.lockCursor = false;
		}
	}
	if(dead) {
		AddRotation(deathRotationSpeed.x * Time.deltaTime,deathRotationSpeed.y*Time.deltaTime);
	}

	// While paused and alive, the gyro is detached and the frame ends before any rotation, so
	// frameDelta keeps its last value.
	if (!dead && JEEnginePause.SystemPaused) {
		if (gyroController != null) {
			if (gyroController.GyroActive) {
				gyroController.DetachGyro();
			}
		}
		return;
	}
	Vector2 lastFrameRot = new Vector2(rotationX,rotationY);
	#region Gyro work
	if(accelerometerControls){
		AccelerometerControl();
	}
	#endregion
	// The world z angle is saved here and written back after the yaw and pitch are set, so roll
	// applied elsewhere survives.
	float tiltAroundZ = transform.eulerAngles.z;
	if(axes == RotationAxes.MouseXAndY)
	{
		float deltaTime = Time.deltaTime;
		float frame = Time.deltaTime;
		// Runs the spring in steps of at most 1/60 s; a 0.05 s frame gives three steps of about
		// 0.0167 s. Velocity is added to the rotation once per step as degrees.
		while(frame > 0.00001f) {
			deltaTime = Mathf.Min(invMaxFrame, frame);
			frame -= invMaxFrame;
			Vector2 desiredRotation = new Vector2(rotationX,rotationY);
			// Clamp rotations
			bool forcedClamp = false;
			desiredRotation.x =ClampAngle(desiredRotation.x, minimumX, maximumX,out forcedClamp);
			desiredRotation.y =ClampAngle(desiredRotation.y, minimumY, maximumY,out forcedClamp);
			// Set first position
			if (firstEntry) {
				desiredPosition = desiredRotation;
				firstEntry = false;
			}
			// Calculate displacement from desired position and current one
			Vector2 displacement = (desiredRotation - desiredPosition);
			// Calculate sprint value
			Vector2 SpringAccel = (-Stiffness * displacement) - (Damping * cameraVelocity);
			// Calculate mass
			Vector2 Accel = SpringAccel / Mass;
			// Update velocity
			cameraVelocity = cameraVelocity + (Accel * deltaTime);
			// Apply velocity
			rotationX = rotationX + cameraVelocity.x;
			rotationY = rotationY + cameraVelocity.y;
		}
		
		// Touch input accumulation-----------------------------------
		if (!useTouch && Input.touchCount == 0) {
			// Set burst to true no touching is being done
			firstTouch = true;
			// Get mouse input
			Vector2 mouseInput = new Vector2( Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y") );
			// Mouse input counts only while the joystick object is active in the hierarchy.
			if(!touchController.gameObject.activeInHierarchy) {
				mouseInput = Vector2.zero;
			}
			Vector2 mouseMovement = Vector2.zero;
			// Calculate mouse input delta
			float deltaMove = mouseInput.magnitude;
			// Calculate speed
			mouseMovement = mouseInput * sensitivty * baseShiftSensitivity * inputSensitivity * 0.3f * 0.7f;
			
			// Calculate acceleration
			rotationAccumulation += mouseMovement;

			
			// Add input acceleration
			rotationX += rotationAccumulation.x;
			rotationY += rotationAccumulation.y;
			desiredPosition += rotationAccumulation;
			rotationAccumulation *= 0.7f;
			
		} else if (FPSMovementController.Singleton != null && SniperScope.instance.guiFireButton.isPushed) {
			firstTouch = true;
			// The drag is measured from where the fire-button delta was when the press began, so
			// holding still adds no turn.
			if(firstTouchFireButton) {
				intialTouchDeltaFireButton = SniperScope.instance.guiFireButton.deltaMove;
				firstTouchFireButton = false;
			}
			// Handle movement joysitck
			Vector2 deltaMoveVec = SniperScope.instance.guiFireButton.deltaMove - intialTouchDeltaFireButton;
			
			// Declare temporary variable
			Vector2 moveSpeedVector = Vector2.zero;
			
			// Calculate displacement
			float deltaDisplacement = deltaMoveVec.magnitude;      
			// Claculate speed vector
			if(deltaDisplacement > 0.0001f) { 
				moveSpeedVector =  deltaMoveVec * sensitivty * baseShiftSensitivity * inputSensitivity;
				// Unlike the joystick branch, the distance curve is always applied here.
				moveSpeedVector *= speedMultiplierBasedOnDistance.Evaluate(moveSpeedVector.magnitude);
			}


			// Add speed to acceleration
			
			// Calculate acceleration
			rotationAccumulation += moveSpeedVector;
			
			// Add input acceleration
			rotationX += rotationAccumulation.x;
			rotationY += rotationAccumulation.y;
			desiredPosition += rotationAccumulation;
			if(accumulateMovement) {
				rotationAccumulation *= 0.7f;
			}else{
				// With accumulateMovement off, nothing carries over, so the view turns only in
				// frames where the finger moves.
				rotationAccumulation *= 0f;
			}
		} else if (touchController.IsFingerDown()&& !accelerometerControls) {
			
			firstTouchFireButton = true;
			// Get initial position if its first touch
			if(firstTouch) {
				intialTouchDelta = touchController.deltaMove;
				firstTouch = false;
			}
			// Handle movement joysitck
			Vector2 deltaMoveVec = touchController.deltaMove - intialTouchDelta;
			
			// Declare temporary variable
			Vector2 moveSpeedVector = Vector2.zero;
			
			// Calculate displacement
			float deltaDisplacement = deltaMoveVec.magnitude;      
			// Claculate speed vector
			if(deltaDisplacement > 0.0001f) { 
				moveSpeedVector =  deltaMoveVec * sensitivty * baseShiftSensitivity * inputSensitivity;
				if(useSpeedMultiplier) {
					moveSpeedVector *= speedMultiplierBasedOnDistance.Evaluate(moveSpeedVector.magnitude);
				}
			}
			
			
			// Add speed to acceleration
			
			// Calculate acceleration
			rotationAccumulation += moveSpeedVector;
			
			// Add input acceleration
			rotationX += rotationAccumulation.x;
			rotationY += rotationAccumulation.y;
			desiredPosition += rotationAccumulation;
			if(accumulateMovement) {
				rotationAccumulation *= 0.7f;
			}else{
				rotationAccumulation *= 0f;
			}
		}
		else{
			firstTouch = true;
			firstTouchFireButton = true;
			rotationX += rotationAccumulation.x;
			rotationY += rotationAccumulation.y;
			desiredPosition += rotationAccumulation;
			if(accumulateMovement) {
				rotationAccumulation *= 0.6f;
			}else{
				rotationAccumulation *= 0f;
			}
		}
		// Clamp rotations
		bool modified = true;
		rotationX = ClampAngle(rotationX, minimumX, maximumX,out modified);
		// When an axis hits its limit, its pending rotation is cleared so it stops pushing against
		// the limit.
		if(modified) {
			rotationAccumulation.x = 0;
		}
		rotationY = ClampAngle(rotationY, minimumY, maximumY,out modified);
		if(modified) {
			rotationAccumulation.y = 0;
		}
		desiredPosition.x =ClampAngle(desiredPosition.x, minimumX, maximumX,out modified);
		desiredPosition.y =ClampAngle(desiredPosition.y, minimumY, maximumY,out modified);
		Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up); 
		Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, Vector3.left); 
		
		// Rotate by reseted original rotation
		transform.localRotation = originalRotation * xQuaternion * yQuaternion; 
		
	}
	else if (axes == RotationAxes.MouseX)
	{ 
		// Single-axis modes read the mouse directly with sensitivityX or sensitivityY, with no
		// spring or accumulation.
		bool modified;
		rotationX += Input.GetAxis("Mouse X") * sensitivityX;
		rotationX = ClampAngle (rotationX, minimumX, maximumX,out modified);
		
		Quaternion xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);
		transform.localRotation = originalRotation * xQuaternion;
	}else{
		bool modified;
		rotationY += Input.GetAxis ("Mouse Y") * sensitivityY;
		rotationY = ClampAngle (rotationY, minimumY, maximumY,out modified);
		
		Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, Vector3.left); 
		transform.localRotation = originalRotation * yQuaternion;
	}
	
	Vector3 currRot = transform.eulerAngles;
	currRot.z = tiltAroundZ;
	transform.eulerAngles = currRot;
	// The change this frame, wrapped to the shorter way round; a raw difference of 350 becomes
	// -10.
	frameDelta.x = SmallestAngleDiff(lastFrameRot.x - rotationX);
	frameDelta.y = SmallestAngleDiff(lastFrameRot.y - rotationY);
}

/// <summary>
/// Wraps only once, so 350 gives -10 and -200 gives 160.
/// </summary>
public float SmallestAngleDiff(float diff) {
	if(diff > 180) {
		diff = diff-360;
	}else if (diff < -180) {
		diff = 360+diff;
	}
	return diff;
}

float invMaxFrame = 1.0f/60.0f;
bool firstEntry =true;
bool firstMouseEntry = true;

void Awake() {
	singleton = this;
	inputSensitivity = GetSensitivity();
	// Overrides any stiffness set in the inspector.
	Stiffness = 15;
	// Get sensitivity
	
	if (gyroActive >= 0) {
		accelerometerControls = gyroActive > 0;
	}
		#region Gyro work
	int gyroSetting;
	// Any stored nonzero GyroSetting turns gyro aiming on.
	if(JEDataAccess.GetInt("GyroSetting",0) == 0) {
		gyroSetting = 0;
	}else{
		gyroSetting = 1;
	}

	SetGyro(gyroSetting == 1);
		#endregion
}
static int gyroActive = -1;

/// <summary>
/// The stored value is a percentage; the default 50 gives 0.5, and values below 1 give the floor of
/// 0.01.
/// </summary>
public static float GetSensitivity() {
float value = 50;
value = JEDataAccess.GetInt("SniperMouseSensitivity",50) / 100.0f;
	if(value < 0.01f)
		return 0.01f;

	return value;
}

public static void SetGyro(bool active) {
	if (singleton != null) {
		Input.gyro.enabled = active;
		singleton.accelerometerControls = active;
	}
	// Recorded even with no instance, so the next Awake can pick it up.
	gyroActive = active ? 1 : 0;;
}

public static void SetSensitivity(float value) {
	// Stored as a truncated percentage, so 0.257 is saved as 25 and read back as 0.25.
	JEDataAccess.SetInt("SniperMouseSensitivity",(int)(value * 100.0f));
	if(singleton != null) {
		singleton.inputSensitivity = GetSensitivity();
	}
}

public float latestPinchToZoom;
public bool PinchToZoom() {
	// Needs two touches that both moved this frame. The difference is the current finger distance
	// minus the previous one, so a positive value means the fingers spread apart. It returns true
	// when both fingers move faster than 0.001 pixels per second.
	if (Input.touchCount == 2) {
		if (Input.GetTouch(0).phase == TouchPhase.Moved && Input.GetTouch(1).phase == TouchPhase.Moved) {
			
			float sLimit = 0.05f;
			float limit = 0.001f;
			Vector2 start = Input.GetTouch(0).position - Input.GetTouch(1).position;
			Vector2 prev = Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);
			float difference = start.magnitude - prev.magnitude;
			float s1 = Input.GetTouch(0).deltaPosition.magnitude / Input.GetTouch(0).deltaTime;
			float s2 = Input.GetTouch(1).deltaPosition.magnitude / Input.GetTouch(1).deltaTime;
			if (difference + sLimit <= 1) {
				if (s1 > limit && s2 > limit) {
					latestPinchToZoom = difference;
					return true;
				}
			} else {
				if (s1 > limit && s2 > limit) {
					latestPinchToZoom = difference;
					return true;
				}
			}
		}
	}
	return false;
}

/// <summary>
/// Wraps once by 360 into about ±360 and then clamps. For example, 400 becomes 40, while -70 with a
/// minimum of -60 becomes -60 and sets modified.
/// </summary>
public static float ClampAngle(float angle, float min, float max,out bool modified) {
	if(angle < -360F) {
		angle += 360F;
	}
	if(angle > 360F) {
		angle -= 360F;
	}

	modified = false;
	if(angle < min || angle > max) {
		modified = true;
	}
	return Mathf.Clamp (angle, min, max);
}
}
