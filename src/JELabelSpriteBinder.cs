/*
 * A MonoBehaviour whose Start and Update have empty bodies.
 */
using UnityEngine;

public class JELabelSpriteBinder : MonoBehaviour
{
    void Start()
    {
    }


    void Update()
    {
    }
}
