/*
 * Rolls a rigid group of unit cubes across a grid level by tipping it 90 degrees over an edge,
 * driven by mouse swipes or the public Move methods. Each roll runs as a coroutine that holds
 * moveLocked, snaps the pose to the grid, notifies every WorldButton and RotatorBlock, then tests
 * for lost support and for the goal. Lost support starts Fall, which drops the body below the
 * level and hands off to ResetObject to put it back at its recorded start pose. Reaching the goal
 * starts DoGoalFall and reports success. A parent on the transform, or a pending ForceMove, pauses
 * input handling.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    /// <summary>
    /// RESTING marks the per-frame support test in Update rather than a roll.
    /// </summary>
    public enum PlayerMoveDirection
    {
        MOVE_X,
        MOVE_NEG_X,
        MOVE_Z,
        MOVE_NEG_Z,
        RESTING
    }

    /// <summary>
    /// fallSpeed is a downward acceleration in units per second squared for both fall coroutines;
    /// fallRotSpeed is the tipping rate in degrees per second during Fall.
    /// </summary>
    public float fallSpeed = 10f;
    public float fallRotSpeed = 90f;
    /// <summary>
    /// Roll speed in degrees per second is moveSpeed plus up to moveSpeedVariance, so with these
    /// defaults a 90 degree roll takes between 4.5 and 9 seconds.
    /// </summary>
    public float moveSpeed = 10f;
    public float moveSpeedVariance = 10f;

    /// <summary>
    /// Move and DoGoalFall start their scans from cubes[0] and compare the rest by world position.
    /// </summary>
    public Transform[] cubes;
    public Transform centerOfMass;
    /// <summary>
    /// Limits every ground raycast in this class to the level geometry layers.
    /// </summary>
    public LayerMask levelMask;
    public GameObject scrapeSound;
    public GameObject hitSound;
    public GameObject goalSound;

    /// <summary>
    /// Starts true so input and rolls are ignored until HandleLevelStarted; it is held for the
    /// whole of each roll, fall and reset, and left set after the goal.
    /// </summary>
    private bool moveLocked = true;
    /// <summary>
    /// True while ForceMoveCoroutine waits, which blocks Update and repeated ForceMove calls.
    /// </summary>
    private bool forcingMove;

    private Vector3 mouseDownPos;
    private Vector3 startPosition;
    private Quaternion startRotation;

    private void Start()
    {
        // Snapping before recording means ResetObject returns the body to a grid-aligned pose.
        SnapObject();
        startPosition = transform.position;
        startRotation = transform.rotation;
    }

    public void HandleLevelStarted()
    {
        moveLocked = false;
    }

    private void Update()
    {
        // A parent is set, for example by RotatorBlock while it turns the body; returning here
        // also skips the support test, so no fall can start mid-turn.
        if (transform.parent != null || forcingMove)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            mouseDownPos = Input.mousePosition;
        }

        if (Input.GetMouseButtonUp(0))
        {
            // The swipe is measured in screen pixels, and drags shorter than 10 pixels are
            // ignored.
            Vector3 diffPos = Input.mousePosition - mouseDownPos;
            if (diffPos.magnitude >= 10f)
            {
                // Screen right maps to world +x and screen up to +z, and ties resolve in the order
                // X, -X, Z, -Z. Example: a drag of (30, 20) gives dots 30, -30, 20 and -20, so the
                // maximum of 30 selects MOVE_X.
                float dotX = Vector3.Dot(diffPos, Vector3.right);
                float dotNegX = Vector3.Dot(diffPos, -Vector3.right);
                float dotZ = Vector3.Dot(diffPos, Vector3.up);
                float dotNegZ = Vector3.Dot(diffPos, Vector3.down);

                float maxDot = Mathf.Max(dotX, dotNegX, dotZ, dotNegZ);

                if (Mathf.Approximately(dotX, maxDot))
                {
                    DoMove(PlayerMoveDirection.MOVE_X);
                }
                else if (Mathf.Approximately(dotNegX, maxDot))
                {
                    DoMove(PlayerMoveDirection.MOVE_NEG_X);
                }
                else if (Mathf.Approximately(dotZ, maxDot))
                {
                    DoMove(PlayerMoveDirection.MOVE_Z);
                }
                else if (Mathf.Approximately(dotNegZ, maxDot))
                {
                    DoMove(PlayerMoveDirection.MOVE_NEG_Z);
                }
            }
        }

        // Running the support test on every idle frame lets a fall start when ground disappears
        // under a resting body, not just after a roll.
        if (!moveLocked)
        {
            CheckFall(PlayerMoveDirection.RESTING, centerOfMass.position);
        }
    }

    public void MoveUp()
    {
        DoMove(PlayerMoveDirection.MOVE_Z);
    }

    public void MoveDown()
    {
        DoMove(PlayerMoveDirection.MOVE_NEG_Z);
    }

    public void MoveRight()
    {
        DoMove(PlayerMoveDirection.MOVE_X);
    }

    public void MoveLeft()
    {
        DoMove(PlayerMoveDirection.MOVE_NEG_X);
    }

    /// <summary>
    /// Requests made while another roll, fall or reset holds the lock are dropped; ForceMove is the
    /// path that waits instead.
    /// </summary>
    public void DoMove(PlayerMoveDirection direction)
    {
        if (moveLocked)
        {
            return;
        }

        StartCoroutine(Move(direction));
    }

    private System.Collections.IEnumerator Move(PlayerMoveDirection direction)
    {
        // ForceMoveCoroutine starts Move directly, so the lock is checked again here. Move runs
        // synchronously up to its first yield, so taking the lock next blocks a second start in
        // the same frame.
        if (moveLocked)
        {
            yield break;
        }
        moveLocked = true;

        Vector3 movePivot = Vector3.zero;
        Vector3 moveAxis = Vector3.zero;

        // The pivot edge is the bottom edge of the cube reaching furthest in the roll direction,
        // half a unit past its center. Example: cubes at x 0 and 1 rolling toward +x give a pivot
        // at x 1.5.
        Transform furthestCube = cubes[0];

        switch (direction)
        {
            case PlayerMoveDirection.MOVE_X:
                for (int i = 1; i < cubes.Length; ++i)
                {
                    if (cubes[i].position.x > furthestCube.position.x)
                    {
                        furthestCube = cubes[i];
                    }
                }
                movePivot = furthestCube.position + new Vector3(0.5f, 0f, 0f);
                // The axis sign makes a positive angle tip the top of the body toward the roll
                // direction; a rotation about -z carries +y toward +x.
                moveAxis = Vector3.forward;
                moveAxis *= -1f;
                break;
            case PlayerMoveDirection.MOVE_NEG_X:
                for (int i = 1; i < cubes.Length; ++i)
                {
                    if (cubes[i].position.x < furthestCube.position.x)
                    {
                        furthestCube = cubes[i];
                    }
                }
                movePivot = furthestCube.position + new Vector3(-0.5f, 0f, 0f);
                moveAxis = Vector3.forward;
                break;
            case PlayerMoveDirection.MOVE_Z:
                for (int i = 1; i < cubes.Length; ++i)
                {
                    if (cubes[i].position.z > furthestCube.position.z)
                    {
                        furthestCube = cubes[i];
                    }
                }
                movePivot = furthestCube.position + new Vector3(0f, 0f, 0.5f);
                moveAxis = Vector3.right;
                break;
            case PlayerMoveDirection.MOVE_NEG_Z:
                for (int i = 1; i < cubes.Length; ++i)
                {
                    if (cubes[i].position.z < furthestCube.position.z)
                    {
                        furthestCube = cubes[i];
                    }
                }
                movePivot = furthestCube.position + new Vector3(0f, 0f, -0.5f);
                moveAxis = Vector3.right;
                moveAxis *= -1f;
                break;
        }

        Transform lowestCube = cubes[0];
        for (int i = 1; i < cubes.Length; ++i)
        {
            if (cubes[i].position.y < lowestCube.position.y)
            {
                lowestCube = cubes[i];
            }
        }
        // The pivot sits half a unit below the lowest cube's center; for example, a lowest cube at
        // y 0.5 gives a pivot at y 0.
        movePivot.y = lowestCube.position.y - 0.5f;

        float angle = 0f;

        float moveSpeedRandom = moveSpeed + (Random.value * moveSpeedVariance);

        GameObject scrapeSoundInstance = Instantiate(scrapeSound, movePivot, Quaternion.identity);
        AudioSource scrapeSoundSource = scrapeSoundInstance.GetComponent<AudioSource>();
        // The scrape and hit pitches are scaled by the same ratio as the speed, so with moveSpeed
        // 10 a random speed of 15 plays them 1.5 times higher.
        scrapeSoundSource.pitch = scrapeSoundSource.pitch * (moveSpeedRandom / moveSpeed);

        // Each frame rebuilds the pose from this captured start pose and the total angle, so the
        // error does not build up from frame to frame.
        Quaternion startRot = transform.rotation;
        Vector3 startPos = transform.position;
        while (angle < 90f)
        {
            float angleDelta = Time.deltaTime * moveSpeedRandom;
            // Clamping makes the last frame land on exactly 90, so the loop exits with the body on
            // the target pose.
            angle = Mathf.Clamp(angle + angleDelta, 0f, 90f);
            transform.position = RotateAroundPivot(startPos, movePivot, Quaternion.AngleAxis(angle, moveAxis));
            transform.rotation = Quaternion.AngleAxis(angle, moveAxis) * startRot;
            yield return null;
        }

        transform.position = RotateAroundPivot(startPos, movePivot, Quaternion.AngleAxis(90f, moveAxis));
        transform.rotation = Quaternion.AngleAxis(90f, moveAxis) * startRot;

        GameObject hitSoundInstance = Instantiate(hitSound, movePivot, Quaternion.identity);
        AudioSource hitSoundSource = hitSoundInstance.GetComponent<AudioSource>();
        hitSoundSource.pitch = hitSoundSource.pitch * (moveSpeedRandom / moveSpeed);

        // Rounding removes float error from the roll before the buttons, rotators and support
        // raycasts read the cube positions.
        SnapObject();

        // Buttons and rotators react to the settled, snapped pose. A rotator can parent the body
        // at this point, which pauses Update until it is released.
        WorldButton[] allButtons = FindObjectsOfType<WorldButton>();
        for (int i = 0; i < allButtons.Length; ++i)
        {
            allButtons[i].HandlePlayerMoved();
        }

        RotatorBlock[] allRotators = FindObjectsOfType<RotatorBlock>();
        for (int i = 0; i < allRotators.Length; ++i)
        {
            allRotators[i].HandlePlayerMoved();
        }

        // Only a roll that neither falls nor reaches the goal unlocks here. Fall keeps the lock
        // until ResetObject releases it, and the goal path leaves it set.
        if (!CheckFall(direction, movePivot))
        {
            if (!CheckGoal())
            {
                moveLocked = false;
            }
            else
            {
                GameStateManager.instance.PlayerSucceeded();
            }
        }
    }

    /// <summary>
    /// Rotates point about pivot by turning its offset. For a pivot of (1.5, 0, 0) and a point of
    /// (1, 0.5, 0), 90 degrees about -z turns the offset (-0.5, 0.5, 0) into (0.5, 0.5, 0), which
    /// gives (2, 0.5, 0), one unit along +x.
    /// </summary>
    Vector3 RotateAroundPivot(Vector3 point, Vector3 pivot, Quaternion angles)
    {
        Vector3 dir = point - pivot;
        dir = angles * dir;
        point = dir + pivot;
        return point;
    }

    /// <summary>
    /// Returns true only when every cube's downward ray within 100 units hits a collider tagged
    /// Goal; a miss or any other tag under a single cube fails the check. On success it also starts
    /// DoGoalFall.
    /// </summary>
    bool CheckGoal()
    {
        for (int i = 0; i < cubes.Length; ++i)
        {
            RaycastHit hitInfo;
            bool hit = Physics.Raycast(cubes[i].position, -Vector3.up, out hitInfo, 100f, levelMask.value);
            if (hit)
            {
                if (hitInfo.transform.tag != "Goal")
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        StartCoroutine(DoGoalFall());
        return true;
    }

    System.Collections.IEnumerator DoGoalFall()
    {
        Transform highestCube = cubes[0];
        for (int i = 1; i < cubes.Length; ++i)
        {
            if (cubes[i].position.y > highestCube.position.y)
            {
                highestCube = cubes[i];
            }
        }
        // Velocity grows downward by fallSpeed each second, so the drop accelerates until the
        // highest cube passes y -20, and then the coroutine ends without releasing the lock.
        Vector3 fallVel = Vector3.zero;

        bool loggedSuccess = false;

        GameObject goalSoundInstance = Instantiate(goalSound, transform.position, transform.rotation);
        // Parenting the goal sound makes it fall with the body. Its volume is y + 1 clamped to
        // 0..1: full at y 0, half at y -0.5 and silent from y -1.
        goalSoundInstance.transform.parent = transform;
        AudioSource goalSoundSource = goalSoundInstance.GetComponentInChildren<AudioSource>();

        while (highestCube.position.y > -20f)
        {
            fallVel.y -= fallSpeed * Time.deltaTime;
            transform.Translate(fallVel * Time.deltaTime, Space.World);
            if (goalSoundSource)
            {
                goalSoundSource.volume = Mathf.Clamp01(transform.position.y + 1f);
            }

            if (!loggedSuccess)
            {
                if (highestCube.position.y < -1f)
                {
                    loggedSuccess = true;
                }
            }

            yield return null;
        }
    }

    bool CheckFall(PlayerMoveDirection moveDirection, Vector3 movePivot)
    {
        // Only cubes centered below y 0.5 count as the bottom layer. Each of them is grounded if
        // level geometry lies within one unit beneath it.
        System.Collections.Generic.List<Transform> bottomCubes = new System.Collections.Generic.List<Transform>();
        for (int i = 0; i < cubes.Length; ++i)
        {
            if (cubes[i].position.y < 0.5f)
            {
                bottomCubes.Add(cubes[i]);
            }
        }

        bool[] hitGroundArray = new bool[bottomCubes.Count];
        for (int i = 0; i < bottomCubes.Count; ++i)
        {
            hitGroundArray[i] = Physics.Raycast(bottomCubes[i].position, -Vector3.up, 1f, levelMask.value);
        }

        bool hitLeft = false;
        bool hitRight = false;
        bool hitForward = false;
        bool hitBack = false;

        Transform rightmostCubeLeft = null;
        Transform leftmostCubeRight = null;
        Transform rearmostCubeForward = null;
        Transform forwardmostCubeBack = null;

        Transform leftmostCube = null;
        Transform rightmostCube = null;
        Transform rearmostCube = null;
        Transform forwardmostCube = null;

        for (int i = 0; i < bottomCubes.Count; ++i)
        {
            if (hitGroundArray[i])
            {
                // Each grounded cube is sorted by its offset from the center of mass, with a 0.1
                // tolerance. hitLeft means support at or past the center toward +x, hitRight
                // toward -x, hitForward toward +z and hitBack toward -z, and a cube under the
                // center sets all four. Example: for cubes at x 0 and 1 with the center at 0.5,
                // the first sets hitRight and the second sets hitLeft, so the body balances along
                // x.
                Vector3 cog = bottomCubes[i].position - centerOfMass.position;
                if (cog.x > -0.1f)
                {
                    hitLeft = true;
                    if (rightmostCubeLeft == null)
                    {
                        rightmostCubeLeft = bottomCubes[i];
                    }
                    else if (rightmostCubeLeft.position.x < bottomCubes[i].position.x)
                    {
                        rightmostCubeLeft = bottomCubes[i];
                    }
                }
                if (cog.x < 0.1f)
                {
                    hitRight = true;
                    if (leftmostCubeRight == null)
                    {
                        leftmostCubeRight = bottomCubes[i];
                    }
                    else if (leftmostCubeRight.position.x > bottomCubes[i].position.x)
                    {
                        leftmostCubeRight = bottomCubes[i];
                    }
                }
                if (cog.z > -0.1f)
                {
                    hitForward = true;
                    if (rearmostCubeForward == null)
                    {
                        rearmostCubeForward = bottomCubes[i];
                    }
                    else if (rearmostCubeForward.position.z < bottomCubes[i].position.z)
                    {
                        rearmostCubeForward = bottomCubes[i];
                    }
                }
                if (cog.z < 0.1f)
                {
                    hitBack = true;
                    if (forwardmostCubeBack == null)
                    {
                        forwardmostCubeBack = bottomCubes[i];
                    }
                    else if (forwardmostCubeBack.position.z > bottomCubes[i].position.z)
                    {
                        forwardmostCubeBack = bottomCubes[i];
                    }
                }
            }
            // Across all bottom cubes, grounded or not, leftmostCube ends at the greatest x,
            // rightmostCube at the least x, rearmostCube at the greatest z and forwardmostCube at
            // the least z.
            if (leftmostCube == null)
            {
                leftmostCube = bottomCubes[i];
            }
            else if (leftmostCube.position.x < bottomCubes[i].position.x)
            {
                leftmostCube = bottomCubes[i];
            }
            if (rightmostCube == null)
            {
                rightmostCube = bottomCubes[i];
            }
            else if (rightmostCube.position.x > bottomCubes[i].position.x)
            {
                rightmostCube = bottomCubes[i];
            }
            if (rearmostCube == null)
            {
                rearmostCube = bottomCubes[i];
            }
            else if (rearmostCube.position.z < bottomCubes[i].position.z)
            {
                rearmostCube = bottomCubes[i];
            }
            if (forwardmostCube == null)
            {
                forwardmostCube = bottomCubes[i];
            }
            else if (forwardmostCube.position.z > bottomCubes[i].position.z)
            {
                forwardmostCube = bottomCubes[i];
            }
        }

        // Ground one unit beyond the outermost bottom cube on a side counts as support on that
        // side, provided the opposite side is already supported.
        if (Physics.Raycast(leftmostCube.position + new Vector3(1f, 0f, 0f), -Vector3.up, 1f, levelMask.value) && hitRight)
        {
            hitLeft = true;
        }
        if (Physics.Raycast(rightmostCube.position + new Vector3(-1f, 0f, 0f), -Vector3.up, 1f, levelMask.value) && hitLeft)
        {
            hitRight = true;
        }
        if (Physics.Raycast(rearmostCube.position + new Vector3(0f, 0f, 1f), -Vector3.up, 1f, levelMask.value) && hitBack)
        {
            hitForward = true;
        }
        if (Physics.Raycast(forwardmostCube.position + new Vector3(0f, 0f, -1f), -Vector3.up, 1f, levelMask.value) && hitForward)
        {
            hitBack = true;
        }

        // With support on all four sides the body stays put and no fall starts.
        if (hitLeft && hitRight && hitForward && hitBack)
        {
            return false;
        }

        // A tipping fall is chosen only when support is one-sided, testing x before z; otherwise
        // fallAxis stays zero and the body drops straight down. Example: with hitLeft alone,
        // support lies only toward +x, so the body tips toward -x about a pivot 1.5 units on the
        // -x side of the greatest-x cube, and axis +z turns +y toward -x.
        Vector3 fallAxis = Vector3.zero;
        Vector3 fallPivotPos = centerOfMass.position;
        if (hitLeft && !hitRight)
        {
            if (leftmostCube)
            {
                fallPivotPos = leftmostCube.position + new Vector3(-1.5f, 0f, 0f);
            }
            fallAxis = Vector3.forward;
        }
        else if (hitRight && !hitLeft)
        {
            if (rightmostCube)
            {
                fallPivotPos = rightmostCube.position + new Vector3(1.5f, 0f, 0f);
            }
            fallAxis = -Vector3.forward;
        }
        else if (hitForward && !hitBack)
        {
            if (rearmostCube)
            {
                fallPivotPos = rearmostCube.position + new Vector3(0f, 0f, -1.5f);
            }
            fallAxis = -Vector3.right;
        }
        else if (hitBack && !hitForward)
        {
            if (forwardmostCube)
            {
                fallPivotPos = forwardmostCube.position + new Vector3(0f, 0f, 1.5f);
            }
            fallAxis = Vector3.right;
        }

        // The pivot is passed in local space so that Fall can follow it while the body both
        // rotates and translates.
        StartCoroutine(Fall(fallAxis, transform.InverseTransformPoint(fallPivotPos)));
        return true;
    }

    System.Collections.IEnumerator Fall(Vector3 rotationAxis, Vector3 localRotationPivot)
    {
        moveLocked = true;

        Vector3 fallVel = Vector3.zero;

        // fallDir is the horizontal direction the body tips toward; for example, axis +z gives -x.
        Vector3 fallDir = Vector3.Cross(rotationAxis, Vector3.up);
        // height is one more than the rounded height of the highest cube. Ground found in fallDir
        // at any distance from 1 to height - 1 beyond the center cancels the rotation, so the body
        // drops straight. Example: a highest cube at y 1 gives height 2, so only the point one
        // unit out is checked.
        int height = 0;
        for (int i = 0; i < cubes.Length; ++i)
        {
            if (cubes[i].position.y > height)
            {
                height = Mathf.RoundToInt(cubes[i].position.y);
            }
        }
        height++;
        for (int i = 1; i < height; ++i)
        {
            if (Physics.Raycast(centerOfMass.position + (fallDir * i), -Vector3.up, 10f, levelMask.value))
            {
                rotationAxis = Vector3.zero;
                break;
            }
        }

        while (transform.position.y > -20f)
        {
            if (rotationAxis != Vector3.zero)
            {
                // The pivot is converted back to world space every frame, which keeps the tipping
                // edge attached to the moving body.
                Vector3 rotationPivot = transform.TransformPoint(localRotationPivot);
                transform.RotateAround(rotationPivot, rotationAxis, Time.deltaTime * fallRotSpeed);
            }
            fallVel.y -= fallSpeed * Time.deltaTime;
            transform.Translate(fallVel * Time.deltaTime, Space.World);
            yield return null;
        }

        // Falling past y -20 ends the fall and starts the respawn, and the lock stays set
        // throughout.
        StartCoroutine(ResetObject());
    }

    System.Collections.IEnumerator ResetObject()
    {
        // Trapdoors are told before the body reappears. The body then drops in from 10 units above
        // its start pose over half a second, as tween rises by 2 per second.
        Trapdoor[] allTrapdoors = FindObjectsOfType<Trapdoor>();
        for (int i = 0; i < allTrapdoors.Length; ++i)
        {
            allTrapdoors[i].HandlePlayerFell();
        }

        transform.position = startPosition + new Vector3(0f, 10f, 0f);
        transform.rotation = startRotation;

        float tween = 0f;
        Vector3 tweenPosStart = transform.position;
        Vector3 tweenPosEnd = startPosition;
        while (tween < 1f)
        {
            tween += Time.deltaTime * 2f;
            transform.position = Vector3.Lerp(tweenPosStart, tweenPosEnd, tween);
            yield return null;
        }
        Instantiate(hitSound, transform.position, Quaternion.identity);
        // The exact start position is set before the lock is released, so input and the idle
        // support test resume from the start pose.
        transform.position = tweenPosEnd;

        moveLocked = false;
    }

    public void ForceMove(PlayerMoveDirection direction)
    {
        // A second request while one is waiting is dropped, not queued.
        if (forcingMove)
        {
            return;
        }

        StartCoroutine(ForceMoveCoroutine(direction));
    }

    private System.Collections.IEnumerator ForceMoveCoroutine(PlayerMoveDirection direction)
    {
        forcingMove = true;

        // Waits out any roll, fall, reset or rotator turn, then calls Move directly. Move runs to
        // its first yield at once, so it takes the lock in the same frame the wait ends.
        while (moveLocked || transform.parent != null)
        {
            yield return null;
        }

        forcingMove = false;

        StartCoroutine(Move(direction));
    }

    /// <summary>
    /// Rounds each Euler angle to the nearest multiple of 90 and each position component to the
    /// nearest integer; for example, 89.7 becomes 90 and 2.0003 becomes 2.
    /// </summary>
    private void SnapObject()
    {
        Vector3 angles = transform.eulerAngles;
        angles.x = Mathf.Round(angles.x / 90f) * 90f;
        angles.y = Mathf.Round(angles.y / 90f) * 90f;
        angles.z = Mathf.Round(angles.z / 90f) * 90f;
        transform.eulerAngles = angles;

        Vector3 pos = transform.position;
        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);
        pos.z = Mathf.Round(pos.z);
        transform.position = pos;
    }
}
