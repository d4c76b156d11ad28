/*
 * Triggers every target when the player ends a roll over this button: PlayerMovement calls
 * HandlePlayerMoved, and ButtonPressed forwards a ButtonPressed message to each target and spawns
 * a click sound.
 */
using UnityEngine;

public class WorldButton : MonoBehaviour
{
    public GameObject[] targets;
    public GameObject clickSFX;

    public LayerMask playerLayerMask;

    public void HandlePlayerMoved()
    {
        if (Physics.Raycast(transform.position + new Vector3(0f, -0.5f, 0f), Vector3.up, 2f, playerLayerMask.value))
        {
            ButtonPressed();
        }
    }

    void ButtonPressed()
    {
        for (int i = 0; i < targets.Length; ++i)
        {
            // DontRequireReceiver lets a target without a ButtonPressed method ignore the message
            // instead of logging an error.
            targets[i].SendMessage("ButtonPressed", SendMessageOptions.DontRequireReceiver);
        }

        GameObject.Instantiate(clickSFX, transform.position, Quaternion.identity);
    }
}
