using System.Collections.Generic;
using UnityEngine;

// Pure client-side pool of bullet decals, reused round-robin like the tracers.
public class BulletDecalManager : MonoBehaviour
{
    public static BulletDecalManager Instance { get; private set; }

    [SerializeField] private GameObject decalPrefab;
    [SerializeField] private int poolSize = 64;

    private readonly Queue<GameObject> pool = new();

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        for (int i = 0; i < poolSize; i++)
        {
            var decal = Instantiate(decalPrefab, transform);
            decal.SetActive(false);
            pool.Enqueue(decal);
        }
    }

    public void SpawnDecal(Vector3 point, Vector3 normal)
    {
        var decal = pool.Dequeue();
        // The decal faces out of the surface it marks.
        decal.transform.SetPositionAndRotation(point, Quaternion.LookRotation(normal));
        decal.SetActive(true);
        pool.Enqueue(decal);
    }
}
