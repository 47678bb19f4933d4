// Stand-in for the blur image effect component (BlurEffect); the game only looks it up.
using UnityEngine;

public class BlurEffect : MonoBehaviour
{
}
