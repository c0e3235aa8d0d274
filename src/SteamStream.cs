using UnityEngine;

public class SteamStream : MonoBehaviour
{
    [Header("Настройки Пара")]
    public bool isEmitting;
    public float damagePerSecond = 5f;

    [Header("Ссылки")]
    public ParticleSystem steamParticles;
    public Collider damageZone;

    void Start()
    {
        // ВАЖНО: При старте обновляем состояние по тому, что в инспекторе
        // Это позволит задать начальное состояние (включен/выключен) в редакторе
        ToggleSteam(isEmitting);
    }

    // Метод для вызова из SpinValve
    public void SetSteamActive(bool state)
    {
        ToggleSteam(state);
    }

    private void ToggleSteam(bool state)
    {
        isEmitting = state;

        // 1. Управляем зоной урона
        if (damageZone) damageZone.enabled = state;

        // 2. Управляем визуалом (ПАРОМ)
        if (steamParticles)
        {
            // Emission Module - это свойство, нельзя просто сделать .enabled = state

            var emission = steamParticles.emission;
            // Only new particles stop; those already emitted fade out on their own.
            emission.enabled = state;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Этот метод не будет вызван, пока мы выключили коллайдер через ToggleSteam
        // Но дополнительная проверка не помешает
        if (!isEmitting) return;

        // Only the collider's own object is checked, not its parents.
        var target = other.GetComponent<IceTarget>();
        if (target != null)
        {
            // Inside physics callbacks deltaTime is the fixed step, so a target gets about
            // damagePerSecond heat per second.
            target.ApplyHeat(damagePerSecond * Time.deltaTime);
        }
    }
}
