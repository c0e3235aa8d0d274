/*
 * Forwards only the first Player-tagged trigger entry to the director, either starting heart
 * tracking or ending it with a look-down, depending on isStartTrigger.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class FallTriggerRelay : MonoBehaviour
{
    public bool isStartTrigger = true; 

    public HeartFallDirector director;
    private bool hasTriggered = false;

    void OnTriggerEnter(Collider other)
    {
        if (!hasTriggered && other.CompareTag("Player"))
        {
            hasTriggered = true;

            if (isStartTrigger)
            {
                director.StartHeartTracking(other.gameObject);
            }
            else
            {
                director.EndHeartTrackingAndLookDown();
            }
        }
    }
}
