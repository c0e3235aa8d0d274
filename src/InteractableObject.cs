/*
 * Finds the player's magnet controller once and, from each of three entry points, plays the
 * matching claw animation (random, left or right) before raising onInteract. If no controller is
 * found, the event still fires.
 */
using UnityEngine;
using UnityEngine.Events;

public class InteractableObject : MonoBehaviour
{
    public UnityEvent onInteract;

    private PlayerMagnetController playerMagnetController;

    private void Awake()
    {
        // Looked up only once, so a controller created after this object wakes is never used.
        playerMagnetController = FindFirstObjectByType<PlayerMagnetController>();
    }

    public void Interact()
    {
        if (playerMagnetController != null)
        {
            playerMagnetController.PlayRandomInteractAnimation();
        }

        onInteract.Invoke();
    }

    public void InteractLeft()
    {
        if (playerMagnetController != null)
        {
            playerMagnetController.PlayLeftInteractAnimation();
        }

        onInteract.Invoke();
    }

    public void InteractRight()
    {
        if (playerMagnetController != null)
        {
            playerMagnetController.PlayRightInteractAnimation();
        }

        onInteract.Invoke();
    }
}
