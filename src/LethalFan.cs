/*
 * Kills the player on contact through either a trigger or a solid collider, passing a fixed reason
 * to the death handler.
 */
using UnityEngine;

public class LethalFan : MonoBehaviour
{
    [Header("Настройки")]
    [Tooltip("Тэг игрока, чтобы лопасти реагировали только на него")]
    public string playerTag = "Player";
    
    [Tooltip("Причина смерти для логов PlayerDeathHandler")]
    public string deathReason = "Размотало на лопастях вентилятора";

    // Если стоит коллайдер "Является триггером" (Is Trigger)
    void OnTriggerEnter(Collider other)
    {
        CheckAndKill(other.gameObject);
    }

    // Если стоит обычный коллайдер (не трогая Is Trigger)
    void OnCollisionEnter(Collision collision)
    {
        CheckAndKill(collision.gameObject);
    }

    private void CheckAndKill(GameObject obj)
    {
        // The tag check and the handler lookup use the object that touched, not its parents, so
        // the handler must sit on that tagged object.
        if (obj.CompareTag(playerTag))
        {
            PlayerDeathHandler deathHandler = obj.GetComponent<PlayerDeathHandler>();
            if (deathHandler != null)
            {
                deathHandler.Die(deathReason);
            }
        }
    }
}
