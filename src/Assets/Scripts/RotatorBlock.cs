/*
 * Turns the player about the vertical axis when a roll ends on top of this block. PlayerMovement
 * calls HandlePlayerMoved after each roll, and DoRotation carries the player by parenting it, then
 * lifts, turns and lowers in sequence.
 */
using UnityEngine;

public class RotatorBlock : MonoBehaviour
{
    public float rotationDegrees = 90f;
    public LayerMask playerLayerMask;
    public GameObject rotationSFX;

    bool ignoreNextTurn = false;

    void Start()
    {
    }

    public void HandlePlayerMoved()
    {
        RaycastHit hitInfo;
        // The ray starts half a unit below the block's center and runs 2 units up, so only a
        // player directly above is found. The hit's root must carry PlayerMovement.
        if (Physics.Raycast(transform.position + new Vector3(0f, -0.5f, 0f), Vector3.up, out hitInfo, 2f, playerLayerMask.value))
        {
            if (hitInfo.transform.root.GetComponent<PlayerMovement>())
            {
                StartCoroutine(DoRotation(hitInfo.transform.root));
            }
        }
    }

    System.Collections.IEnumerator DoRotation(Transform player)
    {
        GameObject.Instantiate(rotationSFX, transform.position, Quaternion.identity);

        // While the player is parented, PlayerMovement.Update ignores input and ForceMove waits,
        // so the player cannot roll during the turn.
        player.parent = transform;

        Vector3 startPos = transform.localPosition;
        Vector3 endPos = transform.localPosition + new Vector3(0f, 0.5f, 0f);
        float posTween = 0f;
        while (posTween < 1f)
        {
            // Rising by 0.5 takes a quarter second, the turn takes half a second and lowering
            // another quarter second. endRot is an absolute local angle and is not added to the
            // current one.
            posTween += Time.deltaTime * 4f;
            transform.localPosition = Vector3.Lerp(startPos, endPos, posTween);
            yield return null;
        }
        transform.localPosition = endPos;

        float rotTween = 0f;
        Quaternion startRot = transform.localRotation;
        Quaternion endRot = Quaternion.Euler(0f, rotationDegrees, 0f);
        while (rotTween < 1f)
        {
            rotTween += Time.deltaTime * 2f;
            transform.localRotation = Quaternion.Lerp(startRot, endRot, rotTween);
            yield return null;
        }

        while (posTween > 0f)
        {
            posTween -= Time.deltaTime * 4f;
            transform.localPosition = Vector3.Lerp(startPos, endPos, posTween);
            yield return null;
        }
        transform.localPosition = startPos;
        
        // Unparenting before the block's rotation is reset leaves the player at its turned world
        // orientation while the block returns to identity.
        player.parent = null;
        transform.localRotation = Quaternion.identity;
        ignoreNextTurn = true;
    }
}
