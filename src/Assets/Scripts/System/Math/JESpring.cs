/*
 * Moves a position toward desiredPosition with a damped spring: each Update call turns the offset
 * and the stored velocity into a force, adds the resulting acceleration to the velocity and adds
 * that velocity to the position. AddVelocity pushes the same velocity, optionally capped by
 * rescaling.
 */
using System;
using UnityEngine;
using Assets.Scripts.System;

namespace Assets.Scripts.System.Math
{
	[Serializable]
	public class JESpring
	{		
		[HideInInspector]
		public Vector3 desiredPosition;
		Vector3 cameraVelocity = Vector2.zero;

		private float deltaDistance = 0.0f;		
		public bool enabled = true;
		public bool useDeltaTimeLimiter = true;
		public void AddVelocity(Vector3 velocityChange, float maxVelocity = -1f)
		{
			cameraVelocity += velocityChange;
			if (maxVelocity > 0)
			{
				if (cameraVelocity.magnitude > maxVelocity)			
					cameraVelocity *= maxVelocity/cameraVelocity.magnitude;				
			}
		}
		public float Stiffness = 40.0f;
		public float Damping = 400.0f;
		public float Mass = 100.0f;	
		
		public Vector3 Update (Vector3 posToUpdate)
		{
			if (JEEnginePause.SystemPaused) 
				return posToUpdate;

			// update position				
			Vector3 distanceFromStart = posToUpdate - desiredPosition;
			Vector3 force = -Stiffness * distanceFromStart - Damping * cameraVelocity;			
			Vector3 accel = force / Mass;
            
			float deltaTime = Time.deltaTime;
			// Clamping the step at 0.03 s keeps one long frame from producing a large velocity
			// jump.
			if (useDeltaTimeLimiter && deltaTime > 0.03f)
				deltaTime = 0.03f;
	
			cameraVelocity = cameraVelocity + accel * deltaTime;
			posToUpdate = posToUpdate + cameraVelocity;

			return posToUpdate;
		}
	}
}
