// Flies its object under a pull towards destination and reports the arrival.
using UnityEngine;

public class ForceMove : MonoBehaviour
{
    /// <summary>Where the object is pulled to (local position).</summary>
    public Vector3 destination;
    /// <summary>How far from destination, per axis, still counts as arrived.</summary>
    public Vector3 deviation;
    /// <summary>Current speed (local units per second); the callers set the starting throw.</summary>
    public Vector3 velocity;
    /// <summary>Strength of the pull (local units per second squared).</summary>
    public float forceAmount;
    /// <summary>Starts moving on the first frame without a further call.</summary>
    public bool playOnAwake;
    /// <summary>Called once on arrival.</summary>
    public Callback<ForceMove> moveOver;

    /// <summary>Slows the speed by this share per second, so the object spirals in instead of orbiting.</summary>
    private const float Drag = 2f;

    private bool moving;

    void Start()
    {
        // Start runs after the callers have filled the fields on the new object.
        moving = playOnAwake;
    }

    void Update()
    {
        if (!moving)
            return;
        float dt = Time.deltaTime;
        Vector3 pos = transform.localPosition;
        Vector3 pull = (destination - pos).normalized * forceAmount;
        velocity = velocity + (pull - velocity * Drag) * dt;
        pos = pos + velocity * dt;
        transform.localPosition = pos;

        Vector3 d = destination - pos;
        if (Mathf.Abs(d.x) <= deviation.x && Mathf.Abs(d.y) <= deviation.y && Mathf.Abs(d.z) <= deviation.z)
        {
            moving = false;
            if (moveOver != null)
                moveOver(this);
        }
    }
}
