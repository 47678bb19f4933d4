/*
 * Declares two enums naming sound types and interaction object types, each starting at None.
 */
using UnityEngine;

public class JESoundManager : MonoBehaviour 
{

	public enum SoundType
	{
		None,
		ZombieWalk,
		ZombieScream,
		ZombieTakeDamage,
		ChainlinkFence,
		Flesh,
		
	}
	public enum InteractionObjectType
	{
		None,
		ZombieSmall,
		ZombieMedium,
		ZombieLarge,
	}
}
