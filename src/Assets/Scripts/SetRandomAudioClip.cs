/*
 * Picks one clip from possibleClips at random and plays it when the source plays on awake; integer
 * Random.Range excludes the upper bound, so every index is valid.
 */
using UnityEngine;

public class SetRandomAudioClip : MonoBehaviour
{
    public AudioClip[] possibleClips;

    void Start()
    {
        GetComponent<AudioSource>().clip = possibleClips[Random.Range(0, possibleClips.Length)];
        if (GetComponent<AudioSource>().playOnAwake)
        {
            GetComponent<AudioSource>().Play();
        }
    }
}
