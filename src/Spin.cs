/*
 * Rotates its object about the local Y axis at 15 degrees per second.
 */
using UnityEngine;


public class Spin : MonoBehaviour
{

    void Update()
    {
        transform.Rotate(new Vector3(0, 15 * Time.deltaTime, 0));
    }
}
