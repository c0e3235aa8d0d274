/*
 * Turns steam particle hits into heat on ice: for each collision message it counts that object's
 * hits and passes heatDamage per hit to IceTarget.ApplyHeat.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class SteamParticleDamager : MonoBehaviour
{
    public float heatDamage = 10f; 
    
    private ParticleSystem _ps;
    private List<ParticleCollisionEvent> _collisionEvents = new List<ParticleCollisionEvent>();

    void Start()
    {
        _ps = GetComponent<ParticleSystem>();
    }

    private void OnParticleCollision(GameObject other)
    {
        Debug.Log($"Пар ударил по: {other.name}");
        IceTarget target = other.GetComponent<IceTarget>();
        
        if (target != null)
        {
            // Counts this system's collision events with that object, e.g. 3 hits at heatDamage 10
            // give 30 heat.
            int numCollisionEvents = _ps.GetCollisionEvents(other, _collisionEvents);
            target.ApplyHeat(heatDamage * numCollisionEvents);
        }
    }
}
