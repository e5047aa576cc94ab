/*
 * Creates a fixed number of tracer copies once in Awake, then reuses them in turn on each
 * SpawnTracer call, so no tracer is created or destroyed later. The first instance becomes the
 * shared Instance.
 */
using System.Collections.Generic;
using UnityEngine;

// Pure client-side pool of tracer effects.
public class TracerManager : MonoBehaviour
{
    public static TracerManager Instance { get; private set; }

    [SerializeField] private GameObject tracerPrefab;
    [SerializeField] private int poolSize = 32;

    private readonly Queue<TracerEffect> pool = new();

    private void Awake()
    {
        // A second manager destroys its own GameObject, so Instance keeps the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // With no prefab the pool stays empty and SpawnTracer does nothing.
        if (tracerPrefab == null)
        {
            return;
        }

        for (int i = 0; i < poolSize; i++)
        {
            var tracerObject = Instantiate(tracerPrefab, transform);
            tracerObject.SetActive(false);
            if (tracerObject.TryGetComponent<TracerEffect>(out var tracer))
            {
                pool.Enqueue(tracer);
            }
        }
    }

    public void SpawnTracer(Vector3 start, Vector3 end)
    {
        if (pool.Count == 0)
        {
            return;
        }

        // The tracer goes straight back to the queue's end, so with a full pool of 32, the 33rd
        // call restarts the oldest tracer even if it is still flying.
        var tracer = pool.Dequeue();
        tracer.Play(start, end);
        pool.Enqueue(tracer);
    }
}
