/*
 * Moves a first-person player on the grid each frame: MovementChange turns joystick or WASD input
 * into a smoothed speed and direction and advances newPosition, then Update either hands the step
 * to a NavMeshAgent or corrects newPosition against enemies and wall squares before committing it.
 * The player is taken off the grid at the start of Update and re-added at its new position at the
 * end. Height is sampled ground plus offsetHeight plus a head bob curve. Start sets the static
 * Singleton, which WeaponMovement reads.
 */
using UnityEngine;
using System;

public class FPSMovementController : MonoBehaviour {

    public float headBobFactor = 0.1f;

    public float acceleration = 5;
    public float deAcceleration = 5;
    /// <summary>
    /// With these keys the curve eases from 0.5 at time 0 to 1.5 at time 1, then is scaled by
    /// headBobFactor.
    /// </summary>
    public AnimationCurve headMovementWalkY = new AnimationCurve(
        new Keyframe(0, 0.5f),
        new Keyframe(1f, 1.5f)
        );

    public float walkWeaponMoveFrequency = 0.6f;

    public class TouchExtended
    {
        public UIJoystick controller;
        public bool firstTouch;
        public Vector2 intialTouchDelta;
        public float deltaDistance;
    }

    public NavMeshAgent playerControlledAgent;
    public HumanActions actions;
    public float currentSpeed = 0;
    float headMovementTime = 0;

    /// <summary>
    /// Proposed position for this frame; MovementChange adds to it and the collision code pushes it
    /// before it is applied.
    /// </summary>
    public Vector3 newPosition;

    public float moveSpeed = 3;
    public float backwardsMoveSpeed = 1;

  
    public UIJoystick touchControllerMovement;

    TouchExtended movement;

    public static Vector2 WeaponMovement
    {
        get
        {
            // moveTimer grows only while moving, so a kick comes about every
            // walkWeaponMoveFrequency seconds of movement; it resets the timer and returns x in
            // -1..0.1 and y in -1..-0.5, otherwise zero.
            if (Singleton.moveTimer > Singleton.walkWeaponMoveFrequency)
            {
                Singleton.moveTimer = 0;
                return new Vector2(UnityEngine.Random.Range(-1f,0.1f), UnityEngine.Random.Range(-1f, -0.5f));
            }
            return Vector3.zero;
        }
    }
    

    void Start()
    {
        // WeaponMovement dereferences Singleton, so it must not be read before this Start has run.
        Singleton = this;
        if (actions == null)
        {
            actions = gameObject.GetComponent<HumanActions>();
        }

        if(touchControllerMovement!= null)
        {
            movement = new TouchExtended() { controller = touchControllerMovement};
        }
        newPosition = transform.position;
        GridManager.Singleton.AddGameObjectToLocation(gameObject.transform.position, gameObject);

        GridManager.AddObject(Globals.TargetType.Human, gameObject, sizeRadius);
    }

    public float offsetHeight;
    public static FPSMovementController Singleton;

    float moveTimer = 0;

    Vector3 lastMovementDir = Vector3.zero;

    public float sizeRadius = 0.5f;

    void Update()
    {
        SniperMouse.Singleton.maximumX = 360;
        SniperMouse.Singleton.minimumX = -360;

        // Taken off the grid before moving and re-added at the final position at the end of
        // Update.
        GridManager.Singleton.RemoveGameObjectFromGrid(transform.gameObject);

        MovementChange(movement);

        GridSquare current;
        if (playerControlledAgent != null)
        {
            // The agent gets only the horizontal step, and newPosition is then reset to where the
            // agent actually ended.
            newPosition.y = transform.position.y;
            playerControlledAgent.Move(newPosition - transform.position);
            newPosition = transform.position;
        }
        else
        {
            if (GridManager.GetSquare(transform.position, out current))
            {
                // Center of the current square at ground level; CalculateBlockedPair uses it to
                // decide which way a pair of walls faces.
                gridCenter = GridManager.GridPositionToWorldPosition(current.X, current.Y);
                gridCenter.y = 0;
                // Each pass may push newPosition again; passes stop on the first true or after 10,
                // and whatever position the last pass leaves is used.
                for (int times = 0; times < 10; times++)
                {
                    if (ValidateAndModifiyDirection(current))
                        break;
                }

            }
            newPosition.y = 0;
            // A step ending in a blocked square is dropped and newPosition reverts, so the player
            // stays put this frame.
            if (!GridManager.IsLocationBlocked(newPosition))
            {
                transform.position = newPosition;
            }
            else
            {
                newPosition = transform.position;
            }

        }


        Vector3 finalPosition = transform.position;

        float height = Globals.SampleHeight(transform.position) + offsetHeight;
        // Bob applies while moving or while bob time is above 0.01; with the default curve at time
        // 0.5 and headBobFactor 0.1 it adds 0.1, and at time 0 still 0.05.
        if (moving || headMovementTime > 0.01f)
        {
            if (Extensions.LastKeyFrameTime(headMovementWalkY) < headMovementTime)
            {
                headMovementTime = 0;
            }
            else
            {
                // Paced by speed, so at speed 0.5 and 0.02 s frames bob time grows 0.01 per frame;
                // it wraps to 0 past the curve's last key.
                headMovementTime += Time.deltaTime * movementFactor;
            }

            // instead of Sin changed to this so the player's head stops moving when they stop walk
            height += headMovementWalkY.Evaluate(headMovementTime) * headBobFactor;
        }

        finalPosition.y = height;

        // Apply position to your character
        transform.position = finalPosition;
        GridManager.Singleton.AddGameObjectToLocation(transform.position, transform.gameObject);
    }


    /// <summary>
    /// Pushes newPosition out of enemies and nearby wall squares and reports whether it is settled:
    /// true means the step is tiny or nothing was pushed, false asks Update for another pass.
    /// </summary>
    public bool ValidateAndModifiyDirection(GridSquare square)
    {
        foreach (GridManager.SphereObject enemy in GridManager.Enemies)
        {
            Vector3 enemyPos = enemy.gameObject.transform.position;
            enemyPos.y = 0;
            float distanceToEnemy = Vector3.Distance(newPosition, enemyPos);

            // An overlapping enemy pushes newPosition straight out to touching distance; radii 0.5
            // and 0.5 with centers 0.6 apart move it to 1.0 apart along the same line.
            if (distanceToEnemy < enemy.radius + sizeRadius)
            {
                Vector3 distance = newPosition - enemyPos;
                distance.Normalize();
                Vector3 desiredPos = (distance * (enemy.radius + sizeRadius)) + enemyPos;
                // get normalized position from current position to enemy position.
                newPosition = desiredPos;
            }
        }
        Vector3 movementDistance = newPosition - transform.position;
        movementDistance.y = 0;
        // A step under 0.01 skips the wall checks and counts as settled.
        if (movementDistance.magnitude < 0.01f)
        {
            return true;
        }

        // Slots hold the eight neighbours row by row without the center: 0 to 2 the row at y-1, 3
        // and 4 left and right in the center row, 5 to 7 the row at y+1; a slot stays null if the
        // neighbour is missing or not a wall.
        GridSquare[] blocked = new GridSquare[8];
        bool blockedFound = true;
        int index = 0;
        int blockedCount = 0;

        for (int y = -1; y <= 1; y++)
        {
            for (int x = -1; x <= 1; x++)
            {
                if (x == 0 && y == 0)
                {
                    continue;
                }

                GridSquare sq;

                if (GridManager.Singleton.TryGetSquare(square.X + x, square.Y + y, out sq))
                {
                    if (sq.IsWall)
                    {
                        blocked[index] = sq;
                        Vector3 blockedPosition = GridManager.GridPositionToWorldPosition(sq.X, sq.Y);
                        blockedPosition.y = 0;
                        newPosition.y = 0;
                        float radiusOfWall = Globals.GridSpacing * 1f;
                        blockedCount++;
                        // Farther than one GridSpacing from the wall center means no overlap;
                        // index is advanced here because continue skips the increment below.
                        if (Vector3.Distance(newPosition, blockedPosition) > radiusOfWall)
                        {
                            index++;
                            continue;
                        }

                        // This means our position is inside the wall.
                        Vector3 distance = newPosition - blockedPosition;
                        distance.Normalize();
                        Vector3 desiredPos = (distance * radiusOfWall) + blockedPosition;
                        // Inside the wall's radius, newPosition is moved to exactly GridSpacing
                        // from its center and the pass is marked unsettled.
                        newPosition = desiredPos;
                        blockedFound = false;
                    }
                }
                index++;
            }
        }

        // The checks join neighbouring slots around the ring, (0,1), (1,2), (0,3), (2,4), (3,5),
        // (4,7), (5,6) and (6,7), treating two walls side by side as one wall line; any pair that
        // moves newPosition ends the pass with false.
        if (blocked[0] != null && blocked[1] != null)
        {
            bool isInside = CalculateBlockedPair(blocked[0], blocked[1]);

            if (!isInside)
            {
                return false;
            }
            if (blockedFound)
            {
                blockedFound = isInside;
            }
        }
        if (blocked[1] != null && blocked[2] != null)
        {
            bool isInside = CalculateBlockedPair(blocked[1], blocked[2]);
            if (!isInside)
            {
                return false;
            }
            if (blockedFound)
            {
                blockedFound = isInside;
            }
        }
        if (blocked[0] != null && blocked[3] != null)
        {
            bool isInside = CalculateBlockedPair(blocked[0], blocked[3]);
            if (!isInside)
            {
                return false;
            }
            if (blockedFound)
            {
                blockedFound = isInside;
            }
        }
        if (blocked[2] != null && blocked[4] != null)
        {
            bool isInside = CalculateBlockedPair(blocked[2], blocked[4]);
            if (!isInside)
            {
                return false;
            }
            if (blockedFound)
            {
                blockedFound = isInside;
            }

        }
        if (blocked[3] != null && blocked[5] != null)
        {
            bool isInside = CalculateBlockedPair(blocked[3], blocked[5]);
            if (!isInside)
            {
                return false;
            }
            if (blockedFound)
            {
                blockedFound = isInside;
            }

        }
        if (blocked[4] != null && blocked[7] != null)
        {
            bool isInside = CalculateBlockedPair(blocked[4], blocked[7]);
            if (!isInside)
            {
                return false;
            }
            if (blockedFound)
            {
                blockedFound = isInside;
            }
        }
        if (blocked[5] != null && blocked[6] != null)
        {
            bool isInside = CalculateBlockedPair(blocked[5], blocked[6]);
            if (!isInside)
            {
                return false;
            }
            if (blockedFound)
            {
                blockedFound = isInside;
            }

        }
        if (blocked[6] != null && blocked[7] != null)
        {
            bool isInside = CalculateBlockedPair(blocked[6], blocked[7]);
            if (!isInside)
            {
                return false;
            }
            if (blockedFound)
            {
                blockedFound = isInside;
            }
        }

        // True only if no single wall pushed newPosition in this pass.
        return blockedFound;

        
    }

    Vector3 gridCenter = Vector3.zero;

    /// <summary>
    /// Keeps newPosition on the open side of a line through two wall squares, using a plane one
    /// GridSpacing in from their midpoint toward gridCenter; it returns false after pulling
    /// newPosition onto the plane and true when nothing moved.
    /// </summary>
    public bool CalculateBlockedPair(GridSquare s1, GridSquare s2)
    {
        Vector3 s1Pos = GridManager.GridPositionToWorldPosition(s1.X, s1.Y);
        Vector3 s2Pos = GridManager.GridPositionToWorldPosition(s2.X, s2.Y);
        Vector3 distanceToCenter = (s1Pos + s2Pos) * 0.5f;
        distanceToCenter.y = 0;
        newPosition.y = 0;
        // first vector.
        Vector3 d1 = s2Pos - s1Pos;
        d1.Normalize();
        Vector3 directionToOrigin = Vector3.zero;
        // The normal points toward gridCenter: a pair wholly to one side in x faces back along x,
        // otherwise a pair below in z faces forward and any other pair faces back.
        if (s1Pos.x > gridCenter.x && s2Pos.x > gridCenter.x)
        {
            directionToOrigin = Vector3.left;
        }
        else if (s1Pos.x < gridCenter.x && s2Pos.x < gridCenter.x)
        {
            directionToOrigin = Vector3.right;
        }
        else if (s1Pos.z < gridCenter.z && s2Pos.z < gridCenter.z)
        {
            directionToOrigin = Vector3.forward;
        }
        else
        {
            directionToOrigin = Vector3.back;
        }
        Vector3 dir = directionToOrigin;
        float radiusOfWall = Globals.GridSpacing * 1f;
        // With spacing 1, midpoint (3,0,0) and normal left, origin is (2,0,0).
        Vector3 origin = distanceToCenter + dir * radiusOfWall;
                
        // create plane
        Plane plane = new Plane(dir, origin);
        Vector3 p = transform.position;
        p.y = 0;
        float hitDist = 0;
        
        // The current position is on the wall side, so newPosition is cast along the normal toward
        // the center.
        if (plane.SameSide(p, s1Pos))
        {
            // attempt to push them out of the square
            Ray movementRay = new Ray(newPosition, dir);// test angle movement
            if (plane.Raycast(movementRay, out hitDist))
            {                
                Vector3 hitPos = newPosition + dir * hitDist;
                // A hit whose squared distance from origin exceeds GridSpacing lies past this wall
                // line, so the pair does not apply; a near hit becomes the new position.
                if (Vector3.SqrMagnitude(hitPos - origin) > Globals.GridSpacing)
                {
                    return true;
                }
                else
                {                    
                    newPosition = hitPos;
                    return false;
                }
            }
            return true;
        }
        else
        {
            // Otherwise the path from the current position to newPosition is cast; only if it
            // crosses the plane near origin is newPosition projected along the normal as above.
            Ray oldPosRay = new Ray(p, newPosition - p);
            if (plane.Raycast(oldPosRay, out hitDist))
            {
                Vector3 hitPos = p + hitDist * oldPosRay.direction.normalized;
                if (Vector3.SqrMagnitude(hitPos - origin) > Globals.GridSpacing)
                {
                    return true;
                }                
                {
                    // attempt to push them out of the square                
                    oldPosRay = new Ray(newPosition, dir);// test angle movement
                    if (plane.Raycast(oldPosRay, out hitDist))
                    {
                        Vector3 newHitPos = newPosition + dir * hitDist;
                        if (Vector3.SqrMagnitude(newHitPos - origin) > Globals.GridSpacing)
                        {
                            return true;
                        }
                        else
                        {                            
                            newPosition = newHitPos;
                            return false;                           
                        }
                    }
                }
            }
            return true;
        }            
    }

    /// <summary>
    /// Also true while decelerating, so head bob runs until the player stops.
    /// </summary>
    public bool moving = false;

    float movementFactor = 0;

    /// <summary>
    /// Reads input, updates currentSpeed and lastMovementDir, and adds this frame's step to
    /// newPosition in x and z only; with no input and speed near 0 it changes nothing.
    /// </summary>
    public void MovementChange(TouchExtended touchController)
    {
        bool movingBackwards = false;
        Vector3 movementDirection = Vector3.zero;

        moving = false;
        bool shouldMoveSmooth = false;

        if (touchController!= null && touchController.controller.IsFingerDown())
        {
            // initial touch
            if (touchController.firstTouch)
            {
                touchController.intialTouchDelta = touchController.controller.deltaMove;
                touchController.firstTouch = false;
                touchController.deltaDistance = 0;
            }
            
            // accumulation of touch

            touchController.controller.accumulatedDelta = true;
            Vector2 delta = touchController.controller.deltaMove;
            // Speed follows finger travel this frame: a delta of 0.05 gives 0.4, from 0.125 up
            // gives full speed, and a zero delta keeps the previous speed.
            float factor = delta.magnitude * 8f;
            
            touchController.deltaDistance += delta.magnitude;
            touchController.deltaDistance = Mathf.Min(Globals.GridSpacing * 2f, touchController.deltaDistance);

            float normalizedFactor = Mathf.Min(factor, 1f);
            if (normalizedFactor > 0)
            {
                currentSpeed = normalizedFactor;
            }

            shouldMoveSmooth = true;
            delta.Normalize();
            movementDirection = new Vector3(delta.x, 0, delta.y);
            if (delta.y < -0.001f)
            {
                movingBackwards = true;                
            }
                        
        }
        else
        {
            // based on keys
            
            if (Input.GetKey(KeyCode.W))
                movementDirection = Vector3.forward;

            // W sets the direction and S, A and D add to it, so W with S cancels to zero yet still
            // flags backwards.
            if (Input.GetKey(KeyCode.S))
            {
                movementDirection += Vector3.back;
                movingBackwards = true;
            }
            if (Input.GetKey(KeyCode.A))
                movementDirection += Vector3.left;
            if (Input.GetKey(KeyCode.D))
                movementDirection += Vector3.right;
        }

        if(movementDirection != Vector3.zero || currentSpeed > 0.00001f)
        {

            if (Mathf.Abs(movementDirection.x) > 0.01f || Mathf.Abs(movementDirection.z) > 0.01f)
            {
                // Keys build lastMovementDir gradually; acceleration 5 and 0.02 s frames add 0.02
                // per frame, about 50 frames from rest to full speed straight ahead.
                Vector3 additiveDirection = movementDirection * acceleration * Time.deltaTime  * 0.2f;

                lastMovementDir += additiveDirection;
                if (!shouldMoveSmooth)
                {
                    // For keys the speed is the built-up direction's length, capped at 1 just
                    // below.
                    currentSpeed = lastMovementDir.magnitude;
                }

                if (currentSpeed > 1) {
                    lastMovementDir.Normalize();
                    currentSpeed = 1;
                }
                moving = true;
                moveTimer += Time.deltaTime;
                if (!shouldMoveSmooth)
                {
                    movementDirection = lastMovementDir;
                }
                else
                {
                    lastMovementDir = movementDirection;
                }

            }
            else
            {
                
                moving = true;
                // Without input speed falls linearly and lastMovementDir shrinks with it;
                // deAcceleration 5 at 0.02 s frames takes full speed to 0 in about 10 frames.
                currentSpeed -= deAcceleration * Time.deltaTime;
                lastMovementDir *= currentSpeed;
                movementDirection = lastMovementDir;
            }
            
            currentSpeed = Mathf.Clamp01(currentSpeed);
            movementFactor = currentSpeed;

            if (movementDirection == Vector3.zero)
            {
                // A zero direction becomes forward so there is always a unit vector for
                // currentSpeed to scale.
                movementDirection = Vector3.forward;
            }
            movementDirection.Normalize();
            movementDirection = transform.TransformDirection(movementDirection);

            if (movingBackwards)
            {
                // Move in 3dSpace.
                newPosition.x += movementDirection.x * Time.deltaTime * backwardsMoveSpeed* currentSpeed;
                newPosition.z += movementDirection.z * Time.deltaTime * backwardsMoveSpeed * currentSpeed;
            }
            else
            {
                // Move in 3dSpace.
                newPosition.x += movementDirection.x * Time.deltaTime * moveSpeed * currentSpeed;
                // moveSpeed 3 at full speed and 0.02 s frames moves 0.06 per frame.
                newPosition.z += movementDirection.z * Time.deltaTime * moveSpeed * currentSpeed;
            }
            

        }
    }
}
