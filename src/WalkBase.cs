/*
 * Moves a game unit across the level grid and drives its footstep sound and camera shake from how
 * fast it moves. A route comes either from SetPath, which searches at once, or from SearchPath
 * followed by polling CompletedSearch, which also turns the route into funnel waypoints. Each
 * frame the owner calls one mover. UpdatePath walks square by square, cutting corners and
 * side-stepping. UpdatePathImproved steers toward the funnel waypoints through the RVO agent that
 * SetupSimulation registers. UpdateDirect heads straight for a point. The movers take the object
 * off its GridManager location before moving, put it back afterwards, and report through the
 * GoalReached, GoalNotReached, TryCrossWall and VisitedNode delegates.
 */
using Assets.Scripts.Algorithm;
using static Assets.Scripts.System.Common.JERecyclePool;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reset clears the resettable state so the instance can start a new walk: the pending search, step
/// index, sound flags and height cache.
/// </summary>
public class WalkBase : JEResetableMonoObject
{
	/// <summary>
	/// Footstep clip; its pitch is set to distancePerWalkSoundStep divided by the current speed.
	/// </summary>
	public JESoundClip walkSound;

	public bool shakeOnWalk;

	/// <summary>
	/// Distance per footstep. With the default 2 and a speed of 4, the pitch becomes 0.5.
	/// </summary>
	public float distancePerWalkSoundStep = 2f;

	public float shakeStrength = 0.3f;

	/// <summary>
	/// The shake offsets are distances. SoundAndShake turns them into times by dividing by speed,
	/// so at speed 4 the first shake comes after 0.75 / 4 = 0.1875 seconds.
	/// </summary>
	public float distanceUntilFirstShake = 0.75f;

	public float distanceUntilSecondShake = 1.25f;

	/// <summary>
	/// Shake repeat distance; at speed 4 the default 2 becomes a cycle of 0.5 seconds.
	/// </summary>
	public float distanceShakeCycle = 2f;

	/// <summary>
	/// Added to the sampled ground height whenever the y position is set.
	/// </summary>
	public float offsetHeight;

	/// <summary>
	/// Index of this walker's RVO agent. It is -1 until SetupSimulation adds one, and it is kept
	/// after that.
	/// </summary>
	private int simulatorId = -1;

	/// <summary>
	/// Turning limit in degrees. While the remaining turn is below it, the step shrinks linearly,
	/// so 7 degrees out of 35 leaves 80% of the step.
	/// </summary>
	public float AllowedWalkTargetAngle = 35f;

	/// <summary>
	/// Cached 1 / AllowedWalkTargetAngle, with -1 meaning not yet computed. It is computed once, on
	/// first use in UpdatePathImproved or MoveTowardsGridCenter, and not recomputed afterwards.
	/// </summary>
	private float allowedDiffInv = -1f;

	public float TurnSpeed = 3f;

	public bool updateHeight = true;

	public float sizeRadius = 0.5f;

	/// <summary>
	/// Index in path of the square the walker last reached; UpdatePath aims at the squares after
	/// it.
	/// </summary>
	protected int currentStep;

	/// <summary>
	/// Centre of the last path square, or the requested point when SetPath is called with
	/// justSetGoal.
	/// </summary>
	public Vector3 GoalLocation;

	/// <summary>
	/// Grid squares of the current route from first to last; IsExtraLocationOk can insert side-step
	/// squares into it.
	/// </summary>
	protected List<GridSquare> path = new List<GridSquare>();

	protected List<Vector3> vectorizedPath = new List<Vector3>();

	public bool respectWalls = true;

	/// <summary>
	/// Edge point pairs built by CompletedSearch from the interior path squares and handed to the
	/// funnel calculation.
	/// </summary>
	private BetterList<Vector3> funnelVertices = new BetterList<Vector3>();

	/// <summary>
	/// Smoothed waypoints produced by the funnel; UpdatePathImproved walks them using the vPos
	/// index.
	/// </summary>
	private BetterList<Vector3> funnelPath = new BetterList<Vector3>();

	/// <summary>
	/// Its cPos is stepped back by one when UpdatePath fails at a wall it cannot attack.
	/// </summary>
	public FollowSearchPath searchPath;

	public bool followPath;

	private Vector3 lastFreeLocation;

	protected float deltaStep;

	/// <summary>
	/// Seconds UpdateDirect lingers near the target before reporting arrival; set back to 0.5 on
	/// every frame the walker is farther away.
	/// </summary>
	public float coolDownMove = 0.5f;

	public WalkBase.VisitedNode VisitedNodeEvent;

	public WalkBase.GoalNotReached GoalNotReachedEvent;

	public WalkBase.GoalReached GoalReachedEvent;

	public WalkBase.TryCrossWall TryCrossWallEvent;

	/// <summary>
	/// Pending threaded search started by SearchPath and cleared by CompletedSearch or Reset.
	/// </summary>
	protected JEThreadedSearchWorker.SearchObject currentSearch;

	/// <summary>
	/// SoundAndShake clears this at zero speed, so PlaySound leaves the shakes off until movement
	/// resumes.
	/// </summary>
	private bool doShake = true;

	/// <summary>
	/// Gates only the starting of the clip in PlaySound; SoundAndShake rewrites it from the current
	/// speed.
	/// </summary>
	public bool playSound = true;

	private bool _currentlyActive;

	/// <summary>
	/// Set by the animation callbacks. While true, the movers halve walk speed and PlaySound treats
	/// every request as a stop.
	/// </summary>
	protected bool movementStoppedByAnimation;

	/// <summary>
	/// Two continuous shakes created lazily in PlaySound and offset by distanceUntilFirstShake and
	/// distanceUntilSecondShake.
	/// </summary>
	private SniperCameraShake.ContinousShakeInstance shake1;

	private SniperCameraShake.ContinousShakeInstance shake2;

	private bool soundPlaying;

	/// <summary>
	/// World-space centres of the path squares, filled by CompletedSearch; the last entry is both
	/// the funnel end and the goal.
	/// </summary>
	private Vector3[] pathPositions;

	/// <summary>
	/// Speed of the last moving frame in UpdateDirect; the fade near the target is scaled from it.
	/// </summary>
	public float lastActiveWalkSpeed;

	/// <summary>
	/// Acceleration factor between 0 and 1. It rises by deltaTime each frame, so from rest full
	/// speed takes one second; sharp turns and blocks lower it or zero it.
	/// </summary>
	private float internalSpeed;

	/// <summary>
	/// Speed the shake timings were last computed for, so they are recomputed only when the speed
	/// changes.
	/// </summary>
	private float lastWalkSpeed;

	[HideInInspector]
	public float lastUpdateActualSpeed;

	private int vPos;

	/// <summary>
	/// Grid square at the frame-start position; UpdatePathImproved uses it to find the wall between
	/// that square and the current one.
	/// </summary>
	private GridSquare lastSquare;

	private float lastHeight;

	/// <summary>
	/// Set once the ground has been sampled; lastSamplePosition keeps the sampled height in its y.
	/// </summary>
	private bool hasSampled;

	/// <summary>
	/// Transform position at the start of the current update; blocked moves fall back to it, and
	/// measured speed is taken from it.
	/// </summary>
	private Vector3 lastPosition;

	private BetterList<GridManager.SphereObject> sTargets = new BetterList<GridManager.SphereObject>();

	private Vector3 lastSamplePosition = Vector3.zero;

	/// <summary>
	/// Speed the walk sound was last tuned for. Pitch and play state change only when the measured
	/// speed moves more than 0.25 away from it.
	/// </summary>
	private float lastSetSoundWalkSpeed = 1f;

	/// <summary>
	/// Reports the internal active flag, which the movers set while moving and clear on arrival,
	/// failure or a block.
	/// </summary>
	public bool IsWalking
	{
		get
		{
			return this.currentlyActive;
		}
	}

	/// <summary>
	/// Changing the flag starts or stops the walk sound and shake through PlaySound; setting the
	/// same value again does nothing audible.
	/// </summary>
	private bool currentlyActive
	{
		get
		{
			return this._currentlyActive;
		}
		set
		{
			if (this._currentlyActive != value)
			{
				this.PlaySound(value);
			}
			this._currentlyActive = value;
		}
	}

	/// <summary>
	/// Snaps the RVO agent onto the transform and gives it zero velocity and top speed.
	/// internalSpeed is capped at 0.75 rather than zeroed, so a restart begins at up to 75% speed.
	/// UpdatePathImproved sets the top speed again on every call.
	/// </summary>
	public void StopWalking()
	{
		Vector3 position = base.transform.position;
		RVO.Simulator.Instance.setAgentPosition(this.simulatorId, new RVO.Vector2(position.x, position.z));
		RVO.Simulator.Instance.setAgentPrefVelocity(this.simulatorId, new RVO.Vector2(0f, 0f));
		RVO.Simulator.Instance.setAgentTopSpeed(this.simulatorId, 0f);
		this.currentlyActive = false;
		this.internalSpeed = Mathf.Min(0.75f, this.internalSpeed);
	}

	public float InternalSpeed
	{
		get
		{
			return this.internalSpeed;
		}
	}

	public void animationStartWalkingState()
	{
		this.movementStoppedByAnimation = false;
	}

	public void animationStopWalkingState()
	{
		this.movementStoppedByAnimation = true;
	}

	/// <summary>
	/// Adds the RVO agent on the first call only, then places it at the transform's ground position
	/// with this radius, a top speed of 0.1 and no velocity. A later call, for example after
	/// RemoveSimulation, reuses the same agent.
	/// </summary>
	public void SetupSimulation()
	{
		if (this.simulatorId < 0)
		{
			this.simulatorId = RVO.Simulator.Instance.addAgent(new RVO.Vector2(base.transform.position.x, base.transform.position.z));
		}
		if (this.simulatorId >= 0)
		{
			RVO.Simulator.Instance.setAgentRadius(this.simulatorId, this.sizeRadius);
			RVO.Simulator.Instance.setAgentTopSpeed(this.simulatorId, 0.1f);
			RVO.Simulator.Instance.setAgentPrefVelocity(this.simulatorId, new RVO.Vector2(0f, 0f));
			RVO.Simulator.Instance.setAgentPosition(this.simulatorId, new RVO.Vector2(base.transform.position.x, base.transform.position.z));
		}
	}

	/// <summary>
	/// Leaves the agent in the simulator but gives it zero radius and speed and moves it to
	/// (-10000, -10000), far from the play area; simulatorId is kept.
	/// </summary>
	public void RemoveSimulation()
	{
		RVO.Simulator.Instance.setAgentRadius(this.simulatorId, 0f);
		RVO.Simulator.Instance.setAgentTopSpeed(this.simulatorId, 0f);
		RVO.Simulator.Instance.setAgentPrefVelocity(this.simulatorId, new RVO.Vector2(0f, 0f));
		RVO.Simulator.Instance.setAgentPosition(this.simulatorId, new RVO.Vector2(-10000f, -10000f));
	}

	/// <summary>
	/// Applies a start (true) or stop (false) to the shakes and the walk clip. soundPlaying stops a
	/// running clip from being restarted and a stopped clip from being stopped again. Shakes are
	/// touched only while shakeOnWalk and doShake are both set.
	/// </summary>
	public void PlaySound(bool value = false)
	{
		if (this.movementStoppedByAnimation)
		{
			value = false;
		}
		if (this.shakeOnWalk && this.doShake && SniperScope.shake != null)
		{
			// Shake instances are created lazily, once SniperScope.shake exists.
			if (this.shake1 == null && SniperScope.shake != null)
			{
				this.shake1 = SniperScope.shake.Create(this.distanceUntilFirstShake, this.distanceShakeCycle, this.shakeStrength);
				this.shake2 = SniperScope.shake.Create(this.distanceUntilSecondShake, this.distanceShakeCycle, this.shakeStrength);
			}
			this.shake1.playing = value;
			this.shake2.playing = value;
		}
		if (this.walkSound != null)
		{
			if (value && this.playSound && !this.soundPlaying)
			{
				this.soundPlaying = true;
				this.walkSound.PlayClip();
			}
			else if (!value && this.soundPlaying)
			{
				this.walkSound.StopClip();
				this.soundPlaying = false;
			}
		}
	}

	/// <summary>
	/// Flags any pending search as completed before dropping the reference, then removes the object
	/// from the grid. The clip is stopped directly because soundPlaying is cleared before
	/// currentlyActive, so the setter's PlaySound(false) no longer stops it.
	/// </summary>
	public override void Reset()
	{
		this.movementStoppedByAnimation = false;
		if (this.currentSearch != null)
		{
			this.currentSearch.completed = true;
		}
		if (this.walkSound != null)
		{
			this.walkSound.StopClip();
		}
		this.soundPlaying = false;
		this.currentSearch = null;
		this.currentlyActive = false;
		this.currentStep = 0;
		this.deltaStep = 0f;
		this.lastSquare = null;
		this.hasSampled = false;
		GridManager.Singleton.RemoveGameObjectFromGrid(base.gameObject);
	}

	/// <summary>
	/// Compares squared distances, which avoids square roots. Returns null for an empty list, and
	/// on equal distances the earlier target wins because the comparison is strict.
	/// </summary>
	public static GameObject FindClosest(Transform transform, List<GameObject> targets)
	{
		Globals.CleanEmpty(targets);
		float closestDistanceSqr = float.MaxValue;
		GameObject result = null;
		for (int i = 0; i < targets.Count; i++)
		{
			float distanceSqr = Vector3.SqrMagnitude(targets[i].transform.position - transform.position);
			if (closestDistanceSqr > distanceSqr)
			{
				closestDistanceSqr = distanceSqr;
				result = targets[i];
			}
		}
		return result;
	}

	/// <summary>
	/// Starts an asynchronous search on GridManager and marks the walker inactive until
	/// CompletedSearch delivers the route. Starting a second search while one is still running
	/// throws UnityException.
	/// </summary>
	public void SearchPath(Vector3 from, Vector3 to, ActionBase actions, bool unblock = true, bool linearPath = false)
	{
		if (this.currentSearch != null && !this.currentSearch.completed)
		{
			throw new UnityException("Searching prior to first search has completed!");
		}
		this.currentSearch = GridManager.Singleton.SearchPath(from, to, this.respectWalls, linearPath);
		this.currentlyActive = false;
	}

	/// <summary>
	/// Poll once per frame after SearchPath. Returns true when no search is pending and false while
	/// one is running. On the frame the result arrives, it returns true only for a non-empty path;
	/// a null or empty result clears the search and the path and deactivates the walker.
	/// </summary>
	public bool CompletedSearch()
	{
		if (this.currentSearch == null)
		{
			return true;
		}
		if (!this.currentSearch.completed)
		{
			return false;
		}
		IEnumerable<GridSquare> foundPath = null;
		if (!GridManager.Singleton.SearchCompleted(this.currentSearch, out foundPath))
		{
			return false;
		}
		this.currentSearch = null;
		this.path.Clear();
		if (foundPath == null)
		{
			this.currentlyActive = false;
			return false;
		}
		foreach (GridSquare item in foundPath)
		{
			this.path.Add(item);
		}
		if (this.path.Count < 1)
		{
			this.currentlyActive = false;
			return false;
		}
		// Each interior path square adds two funnel edge points at the side it leaves by, offset
		// by half a grid spacing. Beside a wall the offset is a quarter, and that narrower offset
		// also carries over to the next square through besideWall.
		this.pathPositions = new Vector3[this.path.Count];
		this.funnelVertices.Clear();
		bool besideWall = false;
		for (int i = 0; i < this.path.Count; i++)
		{
			ref Vector3 squarePosition = ref this.pathPositions[i];
			squarePosition = TileSelector.GridPositionToWorldPosition(this.path[i].X, this.path[i].Y);
			// The first and last squares add no funnel points, and a step that changes both X and
			// Y adds four. Each pair keeps a fixed order for its direction: a +X step gives (x+o,
			// z+o) then (x+o, z-o). With a GridSpacing of 2, o is 1 in the open and 0.5 beside a
			// wall.
			if (i != this.path.Count - 1 && i != 0)
			{
				float edgeOffset = 0.5f;
				Vector2 gridPosition = new Vector2((float)this.path[i].X, (float)this.path[i].Y);
				if (besideWall)
				{
					edgeOffset = 0.25f;
					besideWall = false;
				}
				GridSquare gridSquare;
				if (GridManager.TryGetSquare(gridPosition + Vector2.right, out gridSquare) && gridSquare.IsWall)
				{
					edgeOffset = 0.25f;
					besideWall = true;
				}
				if (GridManager.TryGetSquare(gridPosition - Vector2.right, out gridSquare) && gridSquare.IsWall)
				{
					edgeOffset = 0.25f;
					besideWall = true;
				}
				if (GridManager.TryGetSquare(gridPosition - Vector2.up, out gridSquare) && gridSquare.IsWall)
				{
					edgeOffset = 0.25f;
					besideWall = true;
				}
				if (GridManager.TryGetSquare(gridPosition + Vector2.up, out gridSquare) && gridSquare.IsWall)
				{
					edgeOffset = 0.25f;
					besideWall = true;
				}
				if (this.path[i + 1].X > this.path[i].X)
				{
					this.funnelVertices.Add(new Vector3(this.pathPositions[i].x + Globals.GridSpacing * edgeOffset, 0f, this.pathPositions[i].z + Globals.GridSpacing * edgeOffset));
					this.funnelVertices.Add(new Vector3(this.pathPositions[i].x + Globals.GridSpacing * edgeOffset, 0f, this.pathPositions[i].z - Globals.GridSpacing * edgeOffset));
				}
				else if (this.path[i + 1].X < this.path[i].X)
				{
					this.funnelVertices.Add(new Vector3(this.pathPositions[i].x - Globals.GridSpacing * edgeOffset, 0f, this.pathPositions[i].z - Globals.GridSpacing * edgeOffset));
					this.funnelVertices.Add(new Vector3(this.pathPositions[i].x - Globals.GridSpacing * edgeOffset, 0f, this.pathPositions[i].z + Globals.GridSpacing * edgeOffset));
				}
				if (this.path[i + 1].Y > this.path[i].Y)
				{
					this.funnelVertices.Add(new Vector3(this.pathPositions[i].x - Globals.GridSpacing * edgeOffset, 0f, this.pathPositions[i].z + Globals.GridSpacing * edgeOffset));
					this.funnelVertices.Add(new Vector3(this.pathPositions[i].x + Globals.GridSpacing * edgeOffset, 0f, this.pathPositions[i].z + Globals.GridSpacing * edgeOffset));
				}
				else if (this.path[i + 1].Y < this.path[i].Y)
				{
					this.funnelVertices.Add(new Vector3(this.pathPositions[i].x + Globals.GridSpacing * edgeOffset, 0f, this.pathPositions[i].z - Globals.GridSpacing * edgeOffset));
					this.funnelVertices.Add(new Vector3(this.pathPositions[i].x - Globals.GridSpacing * edgeOffset, 0f, this.pathPositions[i].z - Globals.GridSpacing * edgeOffset));
				}
			}
		}
		// The funnel runs from the walker's current position, not the first square centre, to the
		// last square centre. Its result is written into funnelPath, and vPos restarts at its
		// first waypoint.
		JEFunnelCalculator.Funnel(this.funnelVertices, base.transform.position, this.pathPositions[this.pathPositions.Length - 1], this.funnelPath);
		this.vPos = 0;
		this.GoalLocation = this.pathPositions[this.path.Count - 1];
		this.currentStep = 0;
		this.currentlyActive = true;
		return true;
	}

	/// <summary>
	/// Synchronous route setup that fills path and GoalLocation and leaves funnelPath as it was.
	/// With justSetGoal no search runs: the walker becomes active only if both the point one grid
	/// spacing toward the goal and the goal itself are free; otherwise GoalLocation falls back to
	/// from. Both cases return true.
	/// </summary>
	public bool SetPath(Vector3 from, Vector3 to, ActionBase actions = null, bool unblock = true, bool linearPath = false, bool justSetGoal = false)
	{
		this.path.Clear();
		if (justSetGoal)
		{
			Vector3 a = to - from;
			a.Normalize();
			this.GoalLocation = to;
			if (!GridManager.IsLocationBlocked(from + a * Globals.GridSpacing) && !GridManager.IsLocationBlocked(this.GoalLocation))
			{
				this.currentStep = 0;
				this.currentlyActive = true;
			}
			else
			{
				this.GoalLocation = from;
			}
			return true;
		}
		// The actions' space is unblocked only for the duration of FindPath and blocked again
		// straight after.
		if (actions != null && unblock)
		{
			actions.UnBlockSpace();
		}
		IEnumerable<GridSquare> foundPath = GridManager.Singleton.FindPath(from, to, this.respectWalls, linearPath);
		if (actions != null && unblock)
		{
			actions.BlockSpace();
		}
		if (foundPath == null)
		{
			this.currentlyActive = false;
			return false;
		}
		foreach (GridSquare item in foundPath)
		{
			this.path.Add(item);
		}
		if (this.path.Count < 1)
		{
			this.currentlyActive = false;
			return false;
		}
		Vector3[] squarePositions = new Vector3[this.path.Count];
		for (int i = 0; i < this.path.Count; i++)
		{
			ref Vector3 squarePosition = ref squarePositions[i];
			squarePosition = TileSelector.GridPositionToWorldPosition(this.path[i].X, this.path[i].Y);
		}
		this.GoalLocation = squarePositions[this.path.Count - 1];
		this.currentStep = 0;
		this.currentlyActive = true;
		return true;
	}

	/// <summary>
	/// Fires GoalNotReachedEvent only when the walker was active, so repeated failures while
	/// already stopped stay silent; the walker always ends inactive.
	/// </summary>
	private void FailedToReachGoal()
	{
		if (this.GoalNotReachedEvent != null && this.currentlyActive)
		{
			this.GoalNotReachedEvent();
		}
		this.currentlyActive = false;
	}

	/// <summary>
	/// Unlike FailedToReachGoal, this fires the event whether or not the walker was active.
	/// </summary>
	private void WantToCrossWall(ActionBase.AttackLocation loc)
	{
		if (this.TryCrossWallEvent != null)
		{
			this.TryCrossWallEvent(loc);
		}
		this.currentlyActive = false;
	}

	/// <summary>
	/// Straight-line walk to a point with no path; returns the fraction of walkSpeed used this
	/// frame. Inside 0.75 grid spacing the walker stops moving and coolDownMove counts down while
	/// the reported speed fades as lastActiveWalkSpeed * coolDownMove * 2. With lastActiveWalkSpeed
	/// 4 and 0.25 s left, that speed is 2, and the return is 0.5 at walkSpeed 4. Once the countdown
	/// passes zero, GoalReachedEvent fires.
	/// </summary>
	public float UpdateDirect(Transform transformBase, float walkSpeed, Vector3 targetLocation)
	{
		Vector3 direction = targetLocation - transformBase.position;
		float magnitude = direction.magnitude;
		if (magnitude < Globals.GridSpacing * 0.75f)
		{
			this.coolDownMove -= Time.deltaTime;
			if (this.coolDownMove < 0f)
			{
				this.currentlyActive = false;
				if (this.GoalReachedEvent != null)
				{
					this.GoalReachedEvent();
				}
			}
			else
			{
				this.SoundAndShake(this.lastActiveWalkSpeed * this.coolDownMove * 2f);
			}
			return this.lastActiveWalkSpeed * this.coolDownMove * 2f / walkSpeed;
		}
		this.coolDownMove = 0.5f;
		float fullWalkSpeed = walkSpeed;
		walkSpeed *= Mathf.Min(1f, magnitude / Globals.GridSpacing * 3f);
		float result = walkSpeed / fullWalkSpeed;
		this.lastActiveWalkSpeed = walkSpeed;
		this.SoundAndShake(walkSpeed);
		// The object leaves its grid location before moving and is added at the new location at
		// the end.
		GridManager.Singleton.RemoveGameObjectOnLocation(transformBase.position, transformBase.gameObject);
		float step = walkSpeed * Time.deltaTime;
		direction.y = 0f;
		direction.Normalize();
		Vector3 lookDirection = targetLocation - transformBase.position;
		if (lookDirection == Vector3.zero)
		{
			lookDirection = transformBase.forward + transformBase.position;
		}
		Quaternion targetRotation = Quaternion.LookRotation(lookDirection);
		// Only the yaw of the look rotation is used; the transform keeps its pitch and roll.
		targetRotation = Quaternion.Euler(transformBase.rotation.eulerAngles.x, targetRotation.eulerAngles.y, transformBase.rotation.eulerAngles.z);
		transformBase.rotation = Quaternion.Slerp(transformBase.rotation, targetRotation, Time.deltaTime * this.TurnSpeed);
		float angleToTarget = Mathf.Abs(Globals.RotationDifference(transformBase.rotation, targetRotation));
		float allowedAngle = this.AllowedWalkTargetAngle;
		float stepFactor = 1f;
		// Farther than one step, the walker moves along its facing, shortened by the remaining
		// turn. Within one step, it moves along the direct flat direction instead.
		if (magnitude > step)
		{
			if (angleToTarget < allowedAngle)
			{
				stepFactor -= angleToTarget / allowedAngle;
			}
			direction = transformBase.forward;
		}
		Vector3 position = transformBase.position + direction * step * stepFactor;
		// A blocked destination cancels this frame's move and deactivates the walker, which also
		// stops its sound.
		if (!GridManager.IsLocationBlocked(position))
		{
			this.currentlyActive = true;
		}
		else
		{
			position = transformBase.position;
			this.currentlyActive = false;
		}
		transformBase.position = position;
		if (this.updateHeight)
		{
			Vector3 heightPosition = transformBase.position;
			heightPosition.y = Globals.SampleHeight(transformBase.position) + this.offsetHeight;
			transformBase.position = heightPosition;
		}
		GridManager.Singleton.AddGameObjectToLocation(transformBase.position, transformBase.gameObject);
		return result;
	}

	/// <summary>
	/// Ties shake timing and footstep pitch to the current speed. At zero or negative speed the
	/// shakes stop, doShake is cleared, and PlaySound(false) stops the clip.
	/// </summary>
	private void SoundAndShake(float walkSpeed)
	{
		if (walkSpeed > 0f && this.shakeOnWalk && this.shake1 != null)
		{
			if (this.lastWalkSpeed != walkSpeed)
			{
				this.shake1.distanceShakeCycle = this.distanceShakeCycle / walkSpeed;
				this.shake2.distanceShakeCycle = this.shake1.distanceShakeCycle;
				this.shake1.deltaTime = this.distanceUntilFirstShake / walkSpeed;
				this.shake2.deltaTime = this.distanceUntilSecondShake / walkSpeed;
				this.lastWalkSpeed = walkSpeed;
			}
			this.doShake = true;
			this.shake1.playing = true;
			this.shake2.playing = true;
		}
		else if (this.shake1 != null)
		{
			this.doShake = false;
			this.shake1.playing = false;
			this.shake2.playing = false;
		}
		if (this.walkSound != null && this.walkSound.audioSource != null && walkSpeed > 0f)
		{
			// With distancePerWalkSoundStep 2 and speed 4 the pitch is 0.5; a faster walk gives a
			// lower value.
			this.walkSound.audioSource.pitch = this.distancePerWalkSoundStep / walkSpeed;
			this.playSound = true;
			this.PlaySound(true);
			return;
		}
		this.playSound = false;
		this.PlaySound(false);
	}

	/// <summary>
	/// Follows the funnel waypoints built by CompletedSearch, with the RVO simulator owning the
	/// position. The method reads the agent's position and turns the transform's yaw toward the
	/// next waypoint. It checks walls and blocks, then in finally feeds a preferred velocity back
	/// to the agent and copies the position onto the transform.
	/// </summary>
	public void UpdatePathImproved(Transform transformBase, float walkSpeed, GameObject target)
	{
		RVO.Simulator.Instance.setAgentTopSpeed(this.simulatorId, walkSpeed);
		GridManager.Singleton.RemoveGameObjectFromGrid(transformBase.gameObject);
		this.lastPosition = transformBase.position;
		if (this.movementStoppedByAnimation)
		{
			walkSpeed *= 0.5f;
		}
		RVO.Vector2 agentPosition = RVO.Simulator.Instance.getAgentPosition(this.simulatorId);
		Vector3 position = new Vector3(agentPosition.x(), 0f, agentPosition.y());
		bool pushedFromWall = false;
		Vector3 moveDirection = Vector3.zero;
		float step = 0f;
		try
		{
			// Once vPos is past the last waypoint, the goal counts as reached.
			if (this.vPos >= this.funnelPath.size)
			{
				if (this.GoalReachedEvent != null)
				{
					this.GoalReachedEvent();
				}
				this.currentlyActive = false;
			}
			else
			{
				this.currentlyActive = true;
				Vector3 waypoint = this.funnelPath[this.vPos];
				waypoint.y = 0f;
				// Speed ramps up by deltaTime each frame, so 0.5 s after starting from rest the
				// step is half of walkSpeed * deltaTime.
				this.internalSpeed += Time.deltaTime;
				this.internalSpeed = Mathf.Clamp01(this.internalSpeed);
				step = walkSpeed * Time.deltaTime * this.internalSpeed;
				float stepSqr = step * step;
				position.y = 0f;
				float turnAngle = 0f;
				Vector3 flatWaypoint = waypoint;
				flatWaypoint.y = 0f;
				Vector3 toWaypoint = flatWaypoint - position;
				float sqrMagnitude = toWaypoint.sqrMagnitude;
				if (toWaypoint == Vector3.zero)
				{
					if (target != null)
					{
						toWaypoint = target.transform.position - transformBase.position;
					}
					else
					{
						toWaypoint = transformBase.forward + transformBase.position;
					}
				}
				// Turns only when the facing differs noticeably from the waypoint direction (a
				// vector difference above 0.1); otherwise turnAngle stays 0 and the full step is
				// allowed.
				if (Vector3.SqrMagnitude(transformBase.forward - toWaypoint.normalized) > 0.01f)
				{
					Quaternion targetRotation = Quaternion.LookRotation(toWaypoint);
					targetRotation = Quaternion.Euler(transformBase.rotation.eulerAngles.x, targetRotation.eulerAngles.y, transformBase.rotation.eulerAngles.z);
					transformBase.rotation = Quaternion.Slerp(transformBase.rotation, targetRotation, Time.deltaTime * this.TurnSpeed);
					turnAngle = Mathf.Abs(Globals.RotationDifference(transformBase.rotation, targetRotation));
				}
				moveDirection = transformBase.forward;
				moveDirection.y = 0f;
				if (this.allowedDiffInv < 0f)
				{
					this.allowedDiffInv = 1f / this.AllowedWalkTargetAngle;
				}
				float stepFactor = 1f;
				if (sqrMagnitude > stepSqr)
				{
					// At or beyond the allowed angle the speed is zeroed, so the walker turns in
					// place before moving on.
					if (turnAngle < this.AllowedWalkTargetAngle)
					{
						stepFactor -= turnAngle * this.allowedDiffInv;
					}
					else
					{
						this.internalSpeed = 0f;
					}
				}
				// Below 95% of the step, the ramp-up is also pushed back: at stepFactor 0.5 the speed
				// loses 1.5 times deltaTime, which beats the gain of 1 times deltaTime from the
				// ramp-up above.
				if (stepFactor < 0.95f)
				{
					this.internalSpeed -= Time.deltaTime * (1f + (1f - stepFactor));
				}
				if (sqrMagnitude >= stepSqr)
				{
					step *= stepFactor;
					position.y = 0f;
				}
				position.y = 0f;
				GridSquare gridSquare;
				if (GridManager.GetSquare(position, out gridSquare))
				{
					GridSquare probeSquare;
					GridManager.GetSquare(position + moveDirection * Globals.GridSpacing * 0.75f, out probeSquare);
					// This check runs only for walkers that may break walls (respectWalls false).
					// It probes 0.75 spacing ahead along the facing, and if the current or probe
					// square is destructible or has a wall, it looks for a location to attack. A
					// location already claimed by another attacker is dropped. Either way the
					// walker stops at lastPosition and the update ends with TryCrossWall or
					// GoalNotReached.
					if (this.lastSquare != null && probeSquare != null && !this.respectWalls && (gridSquare.Destructable || gridSquare.HasSquareWall || probeSquare.Destructable || probeSquare.HasSquareWall))
					{
						ActionBase.AttackLocation attackLocation = null;
						if (gridSquare.HasSquareWall && gridSquare.HasWallTo(this.lastSquare))
						{
							attackLocation = this.lastSquare.GetWallAttackLocation(gridSquare);
						}
						else if (gridSquare.HasSquareWall && probeSquare.HasWallTo(gridSquare))
						{
							attackLocation = gridSquare.GetWallAttackLocation(probeSquare);
						}
						else if (probeSquare.Destructable)
						{
							attackLocation = gridSquare.GetWallAttackLocationFromBlockedPosition();
							if (attackLocation == null)
							{
								attackLocation = probeSquare.GetWallAttackLocationFromBlockedPosition();
							}
							if (attackLocation == null || (attackLocation.Attacker != null && attackLocation.Attacker != this))
							{
								attackLocation = null;
							}
						}
						else if (gridSquare.Destructable)
						{
							attackLocation = this.lastSquare.GetWallAttackLocationFromBlockedPosition();
							if (attackLocation == null)
							{
								attackLocation = gridSquare.GetWallAttackLocationFromBlockedPosition();
							}
							if (attackLocation == null || (attackLocation.Attacker != null && attackLocation.Attacker != this))
							{
								attackLocation = null;
							}
						}
						this.internalSpeed = 0f;
						position = this.lastPosition;
						if (attackLocation != null)
						{
							this.WantToCrossWall(attackLocation);
						}
						else
						{
							this.FailedToReachGoal();
						}
						return;
					}
					// lastSquare is refreshed from the frame-start position whenever the walker is
					// in a different square.
					if (gridSquare != this.lastSquare)
					{
						GridManager.GetSquare(this.lastPosition, out this.lastSquare);
					}
					Vector2 wallGridPosition = default(Vector2);
					// Keeps the walker at least 0.75 spacing from each wall centre in the 3x3
					// block around its square. With a spacing of 2, a point 1 unit from a wall
					// centre is pushed out to 1.5 along the line away from it, and the RVO agent
					// is moved there too.
					for (int i = -1; i <= 1; i++)
					{
						for (int j = -1; j <= 1; j++)
						{
							GridSquare gridData = GridManager.Singleton.GetGridData(gridSquare.X + i, gridSquare.Y + j);
							if (gridData != null && gridData.IsWall)
							{
								wallGridPosition.x = (float)(gridSquare.X + i);
								wallGridPosition.y = (float)(gridSquare.Y + j);
								Vector3 wallPosition = GridManager.GridPositionToWorldPosition(ref wallGridPosition);
								wallPosition.y = 0f;
								float wallDistanceSqr = Vector3.SqrMagnitude(position - wallPosition);
								if (wallDistanceSqr < Globals.GridSpacing * 0.75f * (Globals.GridSpacing * 0.75f))
								{
									Vector3 awayFromWall = position - wallPosition;
									awayFromWall.Normalize();
									position = awayFromWall * (Globals.GridSpacing * 0.75f) + wallPosition;
									pushedFromWall = true;
									RVO.Simulator.Instance.setAgentPosition(this.simulatorId, new RVO.Vector2(position.x, position.z));
								}
							}
						}
					}
				}
				// A blocked position reverts to the frame-start point and stops the walker. It
				// counts as failure only if a step from there toward the waypoint is also blocked.
				if (GridManager.IsLocationBlocked(position))
				{
					this.internalSpeed = 0f;
					position = this.lastPosition;
					RVO.Simulator.Instance.setAgentPosition(this.simulatorId, new RVO.Vector2(position.x, position.z));
					if (GridManager.IsLocationBlocked(this.lastPosition + (waypoint - this.lastPosition).normalized * step))
					{
						this.FailedToReachGoal();
						return;
					}
				}
				// A waypoint counts as reached within half a spacing, so the walker does not have
				// to hit it exactly.
				if (Vector3.Distance(position, flatWaypoint) < Globals.GridSpacing * 0.5f)
				{
					this.vPos++;
				}
			}
		}
		finally
		{
			// This sits in finally so the RVO agent gets a preferred velocity on every exit,
			// including the early returns for wall crossing and failure. On those returns
			// moveDirection and step may still be zero, which leaves the agent at rest.
			RVO.Simulator.Instance.setAgentPrefVelocity(this.simulatorId, new RVO.Vector2(moveDirection.x * (step * 4f) * this.internalSpeed, moveDirection.z * (step * 4f) * this.internalSpeed));
			// Pref velocity scales by internalSpeed twice, once inside step and once here, so at
			// internalSpeed 0.5 it is a quarter of full. Measured speed below uses flat positions
			// and is capped at walkSpeed.
			this.lastPosition.y = 0f;
			Vector3 flatPosition = position;
			flatPosition.y = 0f;
			this.lastUpdateActualSpeed = Mathf.Min(walkSpeed, Vector3.Distance(this.lastPosition, flatPosition) / Time.deltaTime);
			// A walker pushed off a wall that moved less than 0.1 this frame is reported as
			// failing.
			if (pushedFromWall && this.lastUpdateActualSpeed < 0.1f)
			{
				this.FailedToReachGoal();
			}
			// The clip stops at a measured speed of 0.1 or below and plays again when the speed
			// rises above 0.1; between those points only the pitch follows.
			if (this.walkSound != null && Mathf.Abs(this.lastSetSoundWalkSpeed - this.lastUpdateActualSpeed) > 0.25f)
			{
				if (this.lastUpdateActualSpeed <= 0.1f)
				{
					this.walkSound.StopClip();
				}
				else
				{
					this.walkSound.audioSource.pitch = this.distancePerWalkSoundStep / this.lastUpdateActualSpeed;
				}
				if (this.lastSetSoundWalkSpeed <= 0.1f && this.lastUpdateActualSpeed > 0.1f)
				{
					this.walkSound.PlayClip();
				}
				this.lastSetSoundWalkSpeed = this.lastUpdateActualSpeed;
			}
			this.SoundAndShake(this.lastUpdateActualSpeed);
			if (this.updateHeight)
			{
				// The ground is sampled again only after moving more than 1.5 units (squared,
				// 2.25) from the last sample.
				if (!this.hasSampled || Vector3.SqrMagnitude(this.lastSamplePosition - position) > 2.25f)
				{
					float sampledHeight = Globals.SampleHeight(position) + this.offsetHeight;
					if (!this.hasSampled)
					{
						this.lastHeight = (position.y = sampledHeight);
					}
					this.lastSamplePosition = position;
					this.lastSamplePosition.y = sampledHeight;
					this.hasSampled = true;
				}
				float heightGap = this.lastSamplePosition.y - transformBase.position.y;
				// Height eases toward the sample by Clamp01(deltaTime * 10) of the gap per frame,
				// which is 20% at a deltaTime of 0.02.
				position.y = transformBase.position.y + heightGap * Mathf.Clamp01(Time.deltaTime * 10f);
				transformBase.position = position;
			}
			else
			{
				transformBase.position = position;
			}
			GridManager.Singleton.AddGameObjectToLocation(transformBase.position, transformBase.gameObject);
		}
	}

	/// <summary>
	/// Square-by-square walker over path. Each call spends a budget of walkSpeed * deltaTime *
	/// internalSpeed, possibly across several squares. It aims at path[currentStep + 1], at the
	/// square after that when isDiagonalMoveOk allows a corner cut, or at the current square when
	/// it is the last. Failures walk back toward the current square's centre.
	/// </summary>
	public void UpdatePath(Transform transformBase, float walkSpeed, GameObject target = null)
	{
		try
		{
			this.lastPosition = transformBase.position;
			if (this.movementStoppedByAnimation)
			{
				walkSpeed *= 0.5f;
			}
			this.SoundAndShake(walkSpeed);
			bool sideStepTried = false;
			int i = this.currentStep + 1;
			// Fails when the path is empty or currentStep has run past the end.
			if (this.path == null || this.path.Count <= 0 || this.path.Count < i)
			{
				this.FailedToReachGoal();
			}
			else
			{
				GridManager.Singleton.RemoveGameObjectOnLocation(transformBase.position, transformBase.gameObject);
				// On the last square the target is that square itself, so the walker centres on
				// it; arriving there pushes currentStep to path.Count.
				if (i == this.path.Count)
				{
					i = this.currentStep;
				}
				else if (this.isDiagonalMoveOk())
				{
					i++;
				}
				this.internalSpeed += Time.deltaTime;
				this.internalSpeed = Mathf.Clamp01(this.internalSpeed);
				float travelLeft = walkSpeed * Time.deltaTime * this.internalSpeed;
				while (travelLeft > 0f && i < this.path.Count)
				{
					Vector3 nextPosition = TileSelector.GridPositionToWorldPosition(this.path[i].X, this.path[i].Y);
					Vector3 currentPosition = TileSelector.GridPositionToWorldPosition(this.path[this.currentStep].X, this.path[this.currentStep].Y);
					Vector3 lookAheadPosition = nextPosition;
					if (i + 1 < this.path.Count)
					{
						int savedStep = this.currentStep;
						this.currentStep = i;
						i++;
						if (this.isDiagonalMoveOk())
						{
							lookAheadPosition = TileSelector.GridPositionToWorldPosition(this.path[i + 1].X, this.path[i + 1].Y);
						}
						else
						{
							lookAheadPosition = TileSelector.GridPositionToWorldPosition(this.path[i].X, this.path[i].Y);
						}
						this.currentStep = savedStep;
						i--;
					}
					Vector3 toNext = nextPosition - transformBase.position;
					toNext.y = 0f;
					nextPosition.y = 0f;
					GridSquare gridData = GridManager.Singleton.GetGridData(this.path[i].X, this.path[i].Y);
					// Walls on the next square matter here only when respectWalls is off. The
					// walker then attacks a wall between the two squares or a destructible square,
					// or it fails and steps searchPath back by one.
					if (!this.respectWalls && (gridData.Destructable || gridData.HasSquareWall))
					{
						GridSquare gridData2 = GridManager.Singleton.GetGridData(this.path[this.currentStep].X, this.path[this.currentStep].Y);
						GridSquare gridData3 = GridManager.Singleton.GetGridData(this.path[i].X, this.path[i].Y);
						ActionBase.AttackLocation attackLocation = null;
						if (gridData.HasSquareWall && gridData3.HasWallTo(gridData2))
						{
							attackLocation = gridData2.GetWallAttackLocation(gridData3);
						}
						else if (gridData.Destructable)
						{
							GridSquare gridSquare;
							GridManager.GetSquare(transformBase.position, out gridSquare);
							attackLocation = gridSquare.GetWallAttackLocationFromBlockedPosition();
							if (attackLocation == null)
							{
								attackLocation = gridData2.GetWallAttackLocationFromBlockedPosition();
							}
							if (attackLocation != null && attackLocation.Attacker != null && attackLocation.Attacker != this)
							{
								attackLocation = null;
							}
						}
						if (attackLocation != null)
						{
							this.WantToCrossWall(attackLocation);
							nextPosition = TileSelector.GridPositionToWorldPosition(this.path[this.currentStep].X, this.path[this.currentStep].Y);
							toNext = nextPosition - transformBase.position;
							// After requesting an attack, the walker keeps centring on its current
							// square until it is within 0.01 of it.
							if (Vector3.Distance(nextPosition, transformBase.position) > 0.01f)
							{
								this.MoveTowardsGridCenter(transformBase, target, currentPosition, nextPosition, nextPosition, travelLeft, ref toNext);
							}
							GridManager.Singleton.AddGameObjectToLocation(transformBase.position, transformBase.gameObject);
							return;
						}
						else
						{
							if (this.searchPath != null && this.searchPath.cPos > 0)
							{
								this.searchPath.cPos--;
							}
							this.FailedToReachGoal();
							GridManager.Singleton.AddGameObjectToLocation(transformBase.position, transformBase.gameObject);
							return;
						}
					}
					else
					{
						GridSquare gridSquare;
						GridManager.GetSquare(nextPosition, out gridSquare);
						if (gridSquare.IsWall)
						{
							nextPosition = TileSelector.GridPositionToWorldPosition(this.path[this.currentStep].X, this.path[this.currentStep].Y);
							toNext = nextPosition - transformBase.position;
							this.MoveTowardsGridCenter(transformBase, target, currentPosition, nextPosition, nextPosition, travelLeft, ref toNext);
							this.FailedToReachGoal();
							GridManager.Singleton.AddGameObjectToLocation(transformBase.position, transformBase.gameObject);
							return;
						}
						else
						{
							// An occupied next square gets one retry per call. IsExtraLocationOk
							// inserts a neighbour across the direction of travel into path, and
							// the loop runs again. If neither side fits, the walker returns toward
							// its current centre and fails.
							if (!sideStepTried)
							{
								if (gridSquare.IsOccupied)
								{
									sideStepTried = true;
									GridSquare cSquare;
									GridManager.GetSquare(currentPosition, out cSquare);
									GridManager.GetSquare(nextPosition, out gridSquare);
									Vector2 tryPos = new Vector2((float)(gridSquare.X - 1), (float)gridSquare.Y);
									if (Math.Abs(toNext.x) > Math.Abs(toNext.z))
									{
										if (toNext.x > 0f && this.IsExtraLocationOk(gridSquare, cSquare, new Vector2((float)gridSquare.X, (float)(gridSquare.Y + 1))))
										{
											continue;
										}
										if (toNext.x < 0f && this.IsExtraLocationOk(gridSquare, cSquare, new Vector2((float)gridSquare.X, (float)(gridSquare.Y - 1))))
										{
											continue;
										}
									}
									else
									{
										if (toNext.z > 0f && this.IsExtraLocationOk(gridSquare, cSquare, new Vector2((float)(gridSquare.X + 1), (float)gridSquare.Y)))
										{
											continue;
										}
										if (toNext.z < 0f && this.IsExtraLocationOk(gridSquare, cSquare, new Vector2((float)(gridSquare.X - 1), (float)gridSquare.Y)))
										{
											continue;
										}
									}
									nextPosition = TileSelector.GridPositionToWorldPosition(this.path[this.currentStep].X, this.path[this.currentStep].Y);
									toNext = nextPosition - transformBase.position;
									this.MoveTowardsGridCenter(transformBase, target, currentPosition, nextPosition, nextPosition, travelLeft, ref toNext);
									this.FailedToReachGoal();
									GridManager.Singleton.AddGameObjectToLocation(transformBase.position, transformBase.gameObject);
									return;
								}
							}
							// With enough budget left, the walker snaps onto the square centre,
							// reports the square, and continues with the remaining distance.
							if (toNext.magnitude < travelLeft)
							{
								travelLeft -= toNext.magnitude;
								if (!GridManager.IsLocationBlocked(nextPosition))
								{
									transformBase.position = nextPosition;
									if (this.VisitedNodeEvent != null)
									{
										this.VisitedNodeEvent(this.path[i]);
									}
									// Normally this sets currentStep to i; when i equals
									// currentStep on the last square it adds 1. With 4 squares,
									// currentStep 3 and i 3, arrival gives currentStep 4 and i 4,
									// which passes the goal test below.
									this.currentStep += Mathf.Max(i - this.currentStep, 1);
									i++;
									this.deltaStep = 0f;
									continue;
								}
								nextPosition = TileSelector.GridPositionToWorldPosition(this.path[this.currentStep].X, this.path[this.currentStep].Y);
								toNext = nextPosition - transformBase.position;
								this.MoveTowardsGridCenter(transformBase, target, currentPosition, nextPosition, nextPosition, travelLeft, ref toNext);
								this.FailedToReachGoal();
								GridManager.Singleton.AddGameObjectToLocation(transformBase.position, transformBase.gameObject);
								return;
							}
							else
							{
								// Without enough budget the walker moves part way, and the rest of
								// the budget is dropped. The square counts as reached once the
								// walker is within half a spacing of its centre.
								if (this.MoveTowardsGridCenter(transformBase, target, currentPosition, nextPosition, nextPosition, travelLeft, ref toNext))
								{
									if (this.VisitedNodeEvent != null)
									{
										this.VisitedNodeEvent(this.path[i]);
									}
									this.currentStep += Mathf.Max(i - this.currentStep, 1);
									i++;
								}
								travelLeft = 0f;
							}
						}
					}
				}
				GridManager.Singleton.AddGameObjectToLocation(transformBase.position, transformBase.gameObject);
				// The goal counts as reached only after both the target index and currentStep have
				// passed the end.
				if (i >= this.path.Count && this.currentStep >= this.path.Count)
				{
					if (this.GoalReachedEvent != null)
					{
						this.GoalReachedEvent();
					}
					this.currentlyActive = false;
				}
			}
		}
		finally
		{
			this.lastPosition.y = 0f;
			Vector3 position = transformBase.position;
			position.y = 0f;
			// Unlike UpdatePathImproved, the measured speed here is not capped at walkSpeed, and
			// height is set straight from the sample without easing.
			this.lastUpdateActualSpeed = Vector3.Distance(this.lastPosition, position) / Time.deltaTime;
			if (this.walkSound != null && Mathf.Abs(this.lastSetSoundWalkSpeed - this.lastUpdateActualSpeed) > 0.25f)
			{
				if (this.lastUpdateActualSpeed <= 0.1f)
				{
					this.walkSound.StopClip();
				}
				else
				{
					this.walkSound.audioSource.pitch = this.distancePerWalkSoundStep / this.lastUpdateActualSpeed;
				}
				if (this.lastSetSoundWalkSpeed <= 0.1f && this.lastUpdateActualSpeed > 0.1f)
				{
					this.walkSound.PlayClip();
				}
				this.lastSetSoundWalkSpeed = this.lastUpdateActualSpeed;
			}
			if (this.updateHeight)
			{
				Vector3 heightPosition = transformBase.position;
				heightPosition.y = Globals.SampleHeight(transformBase.position) + this.offsetHeight;
				transformBase.position = heightPosition;
			}
		}
	}

	/// <summary>
	/// Accepts tryPos only if it exists and is the lastSquare argument itself or an orthogonal
	/// neighbour of it. It must also be neither wall nor occupied, and with respectWalls on there
	/// must be no wall between it and cSquare. An accepted square is inserted right after
	/// currentStep.
	/// </summary>
	private bool IsExtraLocationOk(GridSquare cSquare, GridSquare lastSquare, Vector2 tryPos)
	{
		GridSquare gridSquare;
		if (GridManager.TryGetSquare(tryPos, out gridSquare))
		{
			int dx = Mathf.Abs(lastSquare.X - gridSquare.X);
			int dy = Mathf.Abs(lastSquare.Y - gridSquare.Y);
			if (dx > 1 || dy > 1)
			{
				return false;
			}
			if (dx > 0 && dy > 0)
			{
				return false;
			}
			if (gridSquare.IsWall || gridSquare.IsOccupied)
			{
				return false;
			}
			if (this.respectWalls && cSquare.HasWallTo(gridSquare))
			{
				return false;
			}
			this.path.Insert(this.currentStep + 1, gridSquare);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Decides whether the walker may skip path[currentStep + 1] and go straight to
	/// path[currentStep + 2]. This needs an L-shaped pair of steps whose fourth corner is current +
	/// (third - second); for (0,0), (1,0), (1,1) that corner is (0,1). Walls toward the corner
	/// forbid the cut, the middle, corner and third squares must be unblocked, and the third must
	/// also be unoccupied.
	/// </summary>
	public bool isDiagonalMoveOk()
	{
		if (this.currentStep >= this.path.Count - 2)
		{
			return false;
		}
		bool changesX = false;
		bool changesY = false;
		if (this.path[this.currentStep + 2].X != this.path[this.currentStep].X)
		{
			changesX = true;
		}
		if (this.path[this.currentStep + 2].Y != this.path[this.currentStep].Y)
		{
			changesY = true;
		}
		if (!changesX || !changesY)
		{
			return false;
		}
		int x = this.path[this.currentStep].X + (this.path[this.currentStep + 2].X - this.path[this.currentStep + 1].X);
		int y = this.path[this.currentStep].Y + (this.path[this.currentStep + 2].Y - this.path[this.currentStep + 1].Y);
		if (GridManager.Singleton.GetGridData(this.path[this.currentStep].X, this.path[this.currentStep].Y).HasSquareWall || GridManager.Singleton.GetGridData(this.path[this.currentStep + 1].X, this.path[this.currentStep + 1].Y).HasSquareWall || GridManager.Singleton.GetGridData(x, y).HasSquareWall)
		{
			GridSquare gridData = GridManager.Singleton.GetGridData(this.path[this.currentStep].X, this.path[this.currentStep].Y);
			GridSquare gridData2 = GridManager.Singleton.GetGridData(this.path[this.currentStep + 1].X, this.path[this.currentStep + 1].Y);
			GridSquare gridData3 = GridManager.Singleton.GetGridData(x, y);
			GridSquare gridData4 = GridManager.Singleton.GetGridData(this.path[this.currentStep + 2].X, this.path[this.currentStep + 2].Y);
			if (gridData2.HasWallTo(gridData) || gridData3.HasWallTo(gridData) || gridData2.HasWallTo(gridData4) || gridData3.HasWallTo(gridData4))
			{
				return false;
			}
		}
		if (!GridManager.IsLocationBlocked(TileSelector.GridPositionToWorldPosition(this.path[this.currentStep + 1].X, this.path[this.currentStep + 1].Y)) && !GridManager.IsLocationBlocked(TileSelector.GridPositionToWorldPosition(x, y)) && !GridManager.IsLocationBlocked(TileSelector.GridPositionToWorldPosition(this.path[this.currentStep + 2].X, this.path[this.currentStep + 2].Y)) && !GridManager.IsLocationOccupied(TileSelector.GridPositionToWorldPosition(this.path[this.currentStep + 2].X, this.path[this.currentStep + 2].Y)))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Moves straight toward the target with no blocking checks, and LookAt turns it fully, pitch
	/// included. Returns the distance left after this frame: 1 left at a step of 0.25 gives 0.75,
	/// and 0 once the target is reached. The object is taken off its grid location and not put back
	/// here.
	/// </summary>
	public static float WalkInsidePOI(Transform transformBase, float walkSpeed, Vector3 target)
	{
		if (transformBase == null)
		{
			return 0f;
		}
		float step = walkSpeed * Time.deltaTime;
		GridManager.Singleton.RemoveGameObjectOnLocation(transformBase.position, transformBase.gameObject);
		Vector3 position = transformBase.position;
		Vector3 direction = target - position;
		float magnitude = direction.magnitude;
		transformBase.LookAt(target);
		direction.Normalize();
		if (magnitude < step)
		{
			position = target;
		}
		else
		{
			position += direction * step;
		}
		transformBase.position = position;
		return Math.Max(magnitude - step, 0f);
	}

	/// <summary>
	/// True when the next tile centre is within 1.1 grid spacings on the flat, or closer than this
	/// frame's travel distance.
	/// </summary>
	public bool DistanceAcceptable(Transform transformBase, Vector3 worldTilePositionNext, float travelDistance, Vector3 lastTilePosition)
	{
		Vector3 position = transformBase.position;
		position.y = 0f;
		Vector3 toNext = worldTilePositionNext - position;
		toNext.y = 0f;
		float magnitude = toNext.magnitude;
		return magnitude < Globals.GridSpacing * 1.1f || magnitude < travelDistance;
	}

	/// <summary>
	/// Turns toward the midpoint of the two tile positions and moves to it, using the same
	/// turn-limited step as UpdatePathImproved; every caller here passes the same tile twice, so
	/// the midpoint is that tile's centre. The facing is written into direction. Returns true on
	/// arrival, false while turning in place or when the point is blocked.
	/// </summary>
	public bool MoveTowardsGridCenter(Transform transformBase, GameObject target, Vector3 lastTilePosition, Vector3 worldTilePosition, Vector3 worldTilePositionNext, float travelDistance, ref Vector3 direction)
	{
		float travelDistanceSqr = travelDistance * travelDistance;
		Vector3 position = transformBase.position;
		position.y = 0f;
		float turnAngle = 0f;
		Vector3 midpoint = (worldTilePositionNext + worldTilePosition) * 0.5f;
		Vector3 toMidpoint = midpoint - position;
		float sqrMagnitude = toMidpoint.sqrMagnitude;
		if (toMidpoint == Vector3.zero)
		{
			if (target != null)
			{
				toMidpoint = target.transform.position - transformBase.position;
			}
			else
			{
				toMidpoint = transformBase.forward + transformBase.position;
			}
		}
		if (Vector3.SqrMagnitude(transformBase.forward - toMidpoint.normalized) > 0.01f)
		{
			Quaternion targetRotation = Quaternion.LookRotation(toMidpoint);
			targetRotation = Quaternion.Euler(transformBase.rotation.eulerAngles.x, targetRotation.eulerAngles.y, transformBase.rotation.eulerAngles.z);
			transformBase.rotation = Quaternion.Slerp(transformBase.rotation, targetRotation, Time.deltaTime * this.TurnSpeed);
			turnAngle = Mathf.Abs(Globals.RotationDifference(transformBase.rotation, targetRotation));
		}
		direction = transformBase.forward;
		direction.y = 0f;
		if (this.allowedDiffInv < 0f)
		{
			this.allowedDiffInv = 1f / this.AllowedWalkTargetAngle;
		}
		float stepFactor = 1f;
		if (sqrMagnitude > travelDistanceSqr)
		{
			if (turnAngle < this.AllowedWalkTargetAngle)
			{
				stepFactor -= turnAngle * this.allowedDiffInv;
			}
			else
			{
				this.internalSpeed = 0f;
				if (!GridManager.IsLocationBlocked(position))
				{
					transformBase.position = position;
				}
				return false;
			}
		}
		if (stepFactor < 0.95f)
		{
			this.internalSpeed -= Time.deltaTime * (1f + (1f - stepFactor));
		}
		if (sqrMagnitude >= travelDistanceSqr)
		{
			travelDistance *= stepFactor;
			position += direction.normalized * travelDistance;
			position.y = 0f;
		}
		else
		{
			// When the budget covers the distance, the walker snaps to the point.
			position = midpoint;
		}
		if (!GridManager.IsLocationBlocked(position))
		{
			transformBase.position = position;
		}
		else
		{
			this.internalSpeed = 0f;
			return false;
		}
		if (worldTilePosition == worldTilePositionNext && travelDistanceSqr > sqrMagnitude)
		{
			return true;
		}
		position.y = 0f;
		// Otherwise the tile counts as reached within half a spacing of the midpoint.
		return Vector3.Distance(position, midpoint) < Globals.GridSpacing * 0.5f;
	}

	/// <summary>
	/// Fired by UpdatePath for each path square it reaches.
	/// </summary>
	public delegate void VisitedNode(GridSquare gSquare);

	public delegate void GoalNotReached();

	public delegate void GoalReached();

	/// <summary>
	/// Receives the attack location of the wall or destructible square the walker wants to break
	/// through.
	/// </summary>
	public delegate void TryCrossWall(ActionBase.AttackLocation obstacle);
}
