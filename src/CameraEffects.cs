/*
 * Drives the main camera's orthographic size from a stretch factor and flips the view for an
 * upside-down orientation. SetStretchFactor turns on per-frame easing in Update;
 * ReleaseStretchFactor turns it off and tweens back to minFov with an elastic bounce.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Game camera effect holder.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraEffects : MonoBehaviour
{
    public static CameraEffects instance;
    
    // Components
    private Camera cam;

    // Private
    [SerializeField] private float stretchFactor;
    [SerializeField] private bool isBeingStretched;
    [SerializeField] private float minFov = 5;
    [SerializeField] private float maxFov = 10;
    [SerializeField] private float fovSpeed = 10;

    // Bounce
    [SerializeField] private float bounceDuration = 0.35f;
    [SerializeField] private float bounceElasticity = 0.7f;
    [SerializeField] private float bounceOvershoot = 0.2f;
    
    private void Awake()
    {
        instance = this;
        cam = Camera.main;
    }

    private void Update()
    {
        if (isBeingStretched)
        {
            // The factor maps linearly onto the size range: with 5 and 10, a factor of 0.5 gives
            // 7.5 and 0 gives minFov.
            float targetFov = (minFov + stretchFactor * (maxFov - minFov));
            // Each frame closes a fraction of the remaining gap; at 60 fps with fovSpeed 10 that
            // is about a sixth.
            cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, targetFov, Time.deltaTime * fovSpeed);
        }
    }

    public void SetStretchFactor(float stretchFactor)
    {
        this.stretchFactor = stretchFactor;
        isBeingStretched = true;
    }

    public void SetUpsideDown(bool isUpsideDown)
    {
        if (isUpsideDown)
        {
            transform.rotation = Quaternion.Euler(0, 0, 180);
            // Keeps the y magnitude; the 180 degree rotation goes with positive y, the normal one
            // with negative y.
            transform.position = new Vector3(transform.position.x, Mathf.Abs(transform.position.y), transform.position.z);
        }
        else
        {
            transform.rotation = Quaternion.Euler(0, 0, 0);
            transform.position = new Vector3(transform.position.x, -Mathf.Abs(transform.position.y), transform.position.z);
        }
    }
    
    public void ReleaseStretchFactor()
    {
        stretchFactor = 0;
        // Clearing the flag stops Update from writing the size while the tween below runs.
        isBeingStretched = false;
        cam.DOOrthoSize(minFov, bounceDuration).SetEase(Ease.OutElastic, bounceElasticity, bounceOvershoot).OnComplete(() =>
        {
            stretchFactor = 0;
        });
    }
}
