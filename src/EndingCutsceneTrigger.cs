/*
 * Starts the ending cutscene the first time a collider belonging to a walker controller enters
 * this trigger.
 */
using CMF;
using UnityEngine;

public class EndingCutsceneTrigger : MonoBehaviour
{
    public EndingCutsceneController endingCutscene;

    private bool wasTriggered;

    void OnTriggerEnter(Collider other)
    {
        if (wasTriggered)
        {
            return;
        }

        // Searching parents counts child colliders of the player too.
        AdvancedWalkerController walker = other.GetComponentInParent<AdvancedWalkerController>();

        if (walker == null)
        {
            return;
        }

        wasTriggered = true;

        if (endingCutscene)
        {
            endingCutscene.PlayEnding();
        }
    }
}
