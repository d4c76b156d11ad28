/*
 * Start stores the rest rotation. Each ButtonPressed message toggles between it and a swingDegrees
 * turn about the door's own z axis, and HandlePlayerFell always returns the door to rest.
 */
using UnityEngine;

public class Trapdoor : MonoBehaviour
{
    public float swingDegrees = 90f;

    private Quaternion startRotation;
    private bool swung;

    void Start()
    {
        startRotation = transform.rotation;
    }

    void ButtonPressed()
    {
        Swing(!swung);
    }

    public void HandlePlayerFell()
    {
        Swing(false);
    }

    void Swing(bool toSwung)
    {
        swung = toSwung;
        transform.rotation = swung ? startRotation * Quaternion.AngleAxis(swingDegrees, Vector3.forward) : startRotation;
    }
}
