/*
 * Zoom settings kept on each ZoomPoint object, read by CameraZoom when it targets that point.
 */
using UnityEngine;

public class ValueCam : MonoBehaviour
{
    public float desiredDistance = 10.0f;
    public float minDistance = 2.0f;
    public float maxDistance = 20.0f;
    public float MaxDeg = 80.0f;
    public float startingXDeg = 20.0f;
    public float startingYDeg = 0.0f;
}
