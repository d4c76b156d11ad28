/*
 * Awake publishes the component as the static instance, and Start tells every live PlayerMovement
 * that the level has begun. PlayerSucceeded starts a coroutine that waits nextLevelDelay seconds
 * of game time, then loads the next level index.
 */
using UnityEngine;

public class GameStateManager : MonoBehaviour
{
    public static GameStateManager instance;

    public float nextLevelDelay = 2f;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        PlayerMovement[] allPlayers = FindObjectsOfType<PlayerMovement>();
        for (int i = 0; i < allPlayers.Length; ++i)
        {
            allPlayers[i].HandleLevelStarted();
        }
    }

    public void PlayerSucceeded()
    {
        StartCoroutine(LoadNextLevel());
    }

    System.Collections.IEnumerator LoadNextLevel()
    {
        yield return new WaitForSeconds(nextLevelDelay);
        Application.LoadLevel(Application.loadedLevel + 1);
    }
}
