/*
 * Spawns a copy of audioToSpawn at this object's position at random intervals, each drawn between
 * spawnDelayMin and spawnDelayMax seconds after the previous spawn.
 */
using UnityEngine;

public class RandomSoundSpawner : MonoBehaviour
{
    public GameObject audioToSpawn;

    public float spawnDelayMin = 1f;
    public float spawnDelayMax = 2f;

    float nextSpawnTime;

    void Start()
    {
        nextSpawnTime = Time.time + Random.Range(spawnDelayMin, spawnDelayMax);
    }

    void Update()
    {
        // Rescheduling from the current time allows at most one spawn per frame.
        if (Time.time >= nextSpawnTime)
        {
            GameObject.Instantiate(audioToSpawn, transform.position, Quaternion.identity);
            nextSpawnTime = Time.time + Random.Range(spawnDelayMin, spawnDelayMax);
        }
    }
}
