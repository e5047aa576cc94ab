using UnityEngine;

// Pure visual. Flies from the start point toward the end point within a
// configurable lifetime, then deactivates so TracerManager can reuse it.
// Travel speed is derived from the distance and lifetime, clamped between
// a minimum and maximum speed.
public class TracerEffect : MonoBehaviour
{
    [SerializeField] private float lifetime = 0.1f;
    [SerializeField] private float minSpeed = 150f;
    [SerializeField] private float maxSpeed = 2000f;

    private Vector3 startPos;
    private Vector3 direction;
    private float totalDistance;
    private float travelSpeed;
    private float elapsed;

    public void Play(Vector3 start, Vector3 end)
    {
        var delta = end - start;
        totalDistance = delta.magnitude;
        // With zero distance, forward is used so LookRotation gets a valid vector.
        direction = totalDistance > Mathf.Epsilon ? delta / totalDistance : Vector3.forward;

        // Speed covers the distance in one lifetime, clamped. 100 units gives 1000. 5 units gives
        // 50, raised to 150, so the tracer arrives in about 0.033 s.
        float requiredSpeed = lifetime > Mathf.Epsilon ? totalDistance / lifetime : totalDistance;
        travelSpeed = Mathf.Clamp(requiredSpeed, minSpeed, maxSpeed);

        startPos = start;
        elapsed = 0f;
        transform.position = start;
        transform.rotation = Quaternion.LookRotation(direction);
        gameObject.SetActive(true);
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        float traveled = travelSpeed * elapsed;
        // The tracer stops at whichever comes first. When the speed is capped it can vanish short
        // of the end: 400 units needs 4000 but is capped at 2000, so it has covered 200 units when
        // the lifetime ends.
        if (traveled >= totalDistance || elapsed >= lifetime)
        {
            gameObject.SetActive(false);
            return;
        }

        transform.position = startPos + direction * traveled;
    }
}
