/*
 * Calls Die on the PlayerDeathHandler of any Player-tagged collider that enters this trigger,
 * passing this object's name in the message; colliders without the handler are ignored.
 */
using UnityEngine;

public class KillZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Мы просто пытаемся найти на объекте скрипт смерти
            PlayerDeathHandler deathHandler = other.GetComponent<PlayerDeathHandler>();
            
            if (deathHandler != null)
            {
                deathHandler.Die("Попал в KillZone. Имя объекта: " + gameObject.name);
            }
        }
    }
}
