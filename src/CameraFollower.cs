/*
 * Eases the camera toward a target plus an offset in every late update.
 */
using UnityEngine;

public class CameraFollower : MonoBehaviour
{
    [SerializeField] private Vector3 offset;
    [SerializeField] private float smoothness = 0.1f;
    [SerializeField] private bool autoOffset;
    [SerializeField] private Transform target;

    void LateUpdate()
    {
        if (target == null) return;

        // Covers a fixed fraction of the remaining gap per frame, so how fast it catches up
        // depends on the frame rate.
        transform.position = Vector3.Lerp(transform.position, target.position + offset, smoothness);
    }

    public void SetTarget(Transform _target)
    {
        target = _target;
        offset = transform.position - target.position;
    }
}
