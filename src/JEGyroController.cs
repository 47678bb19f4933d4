/*
 * Rotates this transform toward the device gyro attitude and publishes gravity changes relative to
 * a baseline. AttachGyro sets up the reference frames in order: base orientation, calibration from
 * the current attitude, camera base from the current heading, then the reference rotation built
 * from those. After that it takes the first reading. Update refreshes only while the gyro is
 * attached.
 */
using UnityEngine;

#region Security

using Assets.Scripts.System.Security;


#endregion

public class JEGyroController : MonoBehaviour
{
	private const float lowPassFilterFactor = 0.2f;
	private const float DampeningModifier = 0.01f;
	
	public bool GyroActive
	{
		get{
			return gyroEnabled;
		}
	}

	private bool gyroEnabled;

	public float xChange = 0.0f;
	private float driftX = 0.0f;
	public float yChange = 0.0f;
	private float driftY = 0.0f;
	private float zChange = 0.0f;

	/// <summary>
	/// A 90-degree turn about x. GetRotFix returns identity, so baseOrientation ends up equal to
	/// this.
	/// </summary>
	private readonly Quaternion baseIdentity = Quaternion.Euler(90, 0, 0);
	private readonly Quaternion landscapeRight = Quaternion.Euler(0, 0, 90);
	private readonly Quaternion landscapeLeft = Quaternion.Euler(0, 0, -90);
	private readonly Quaternion upsideDown = Quaternion.Euler(0, 0, 180);
	private Quaternion cameraBase = Quaternion.identity;
	private Quaternion calibration = Quaternion.identity;
	private Quaternion baseOrientation = Quaternion.Euler(90, 0, 0);
	private Quaternion baseOrientationRotationFix = Quaternion.identity;
	private Quaternion referanceRotation = Quaternion.identity;

	private Vector3 zeroGravity = Vector3.zero;

	protected void Update ()
	{
		if (!gyroEnabled) {
			return;
		}

		UpdateGyro ();
	}

	private void DrawDebugLabels()
	{
		GUILayout.Label ("Gyro Gravity: ");
		GUILayout.Label ("Gyro Gravity: ");
		GUILayout.Label ("Gyro Gravity: " + Input.gyro.gravity);
		GUILayout.Label ("Acceleration: " + Input.acceleration);
		GUILayout.Label ("Zero gravity: " + zeroGravity);
		GUILayout.Label ("Change: " + xChange + " " + yChange + " " + zChange);
	}

	public void UpdateGyro()
	{
		// Gravity y feeds zChange, and the negated gravity z feeds yChange.
		xChange = (Input.gyro.gravity.x - zeroGravity.x);
		zChange = (Input.gyro.gravity.y - zeroGravity.y);
		yChange = -(Input.gyro.gravity.z - zeroGravity.z);
		// Each reading moves the baseline by the change times deltaTime times 0.01. For example, a
		// change of 0.5 at deltaTime 0.02 moves it by 0.0001.
		zeroGravity.x -= xChange * Time.deltaTime * DampeningModifier;
		zeroGravity.z += yChange * Time.deltaTime * DampeningModifier;
		zeroGravity.y -= zChange * Time.deltaTime * DampeningModifier;

		// yChange takes whichever of the two vertical-axis values has the larger magnitude.
		if (Mathf.Abs (zChange) > Mathf.Abs (yChange)) {
			yChange = zChange;
		}

		// Each frame covers a fixed 20% of the remaining angle toward the target, which smooths
		// gyro jitter.
		transform.rotation = Quaternion.Slerp (transform.rotation, cameraBase * (ConvertRotation (referanceRotation * Input.gyro.attitude) * GetRotFix ()), lowPassFilterFactor);
	}

	public void AttachGyro ()
	{
		gyroEnabled = true;
		ResetBaseOrientation ();
		UpdateCalibration (true);
		UpdateCameraBaseRotation (true);
		RecalculateReferenceRotation ();
		UpdateGyro ();
		// The baseline is set after the first update, so later changes are measured from this
		// moment's gravity.
		zeroGravity = Input.gyro.gravity;
	}

	public void DetachGyro ()
	{
		gyroEnabled = false;
	}

	private void UpdateCalibration (bool onlyHorizontal)
	{
		if (onlyHorizontal) {
			// The attitude's backward direction is projected onto the XY plane. If it points
			// straight along z, the projection is zero and calibration falls back to identity.
			var fw = (Input.gyro.attitude) * (-Vector3.forward);
			fw.z = 0;
			if (fw == Vector3.zero) {
				calibration = Quaternion.identity;
			} else {
				calibration = (Quaternion.FromToRotation (baseOrientationRotationFix * Vector3.up, fw));
			}
		} else {
			calibration = Input.gyro.attitude;
		}
	}

	private void UpdateCameraBaseRotation (bool onlyHorizontal)
	{
		if (onlyHorizontal) {
			// The camera's forward is flattened to the horizontal so only its heading is kept.
			// Looking straight up or down gives identity.
			var fw = transform.forward;
			fw.y = 0;
			if (fw == Vector3.zero) {
				cameraBase = Quaternion.identity;
			} else {
				cameraBase = Quaternion.FromToRotation (Vector3.forward, fw);
			}
		} else {
			cameraBase = transform.rotation;
		}
	}
	
	private static Quaternion ConvertRotation (Quaternion q)
	{
		// z and w are negated. Because q and -q are the same rotation, this equals negating x and
		// y instead.
		return new Quaternion (q.x, q.y, -q.z, -q.w);	
	}

	private Quaternion GetRotFix ()
	{
		return Quaternion.identity;
	}

	private void ResetBaseOrientation ()
	{
		baseOrientationRotationFix = GetRotFix ();
		baseOrientation = baseOrientationRotationFix * baseIdentity;
	}

	private	void RecalculateReferenceRotation ()
	{
		// Combines the inverse base orientation with the inverse calibration. This must run after
		// both are set, or it uses stale values.
		referanceRotation = Quaternion.Inverse (baseOrientation) * Quaternion.Inverse (calibration);
	}
}
