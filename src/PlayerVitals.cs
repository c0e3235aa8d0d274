/*
 * Tracks health and temperature. Each frame, temperature eases toward a target set by
 * SetEnvironmentTemperature. Out-of-range temperature drains health and cold slows the walker.
 * Health regenerates after a delay since the last damage. Reaching zero calls
 * PlayerDeathHandler.Die, and ResetVitals restores health and the target temperature.
 */
using UnityEngine;

public class PlayerVitals : MonoBehaviour
{
    [Header("Здоровье")]
    public float maxHealth = 100f;
    public float currentHealth;
    
    [Header("Halo Регенерация")]
    public float regenDelay = 3f;
    public float regenRate = 25f;
    private float lastDamageTime;

    [Header("Температура")]
    public float currentTemp = 25f;     
    public float defaultRoomTemp = 25f; 
    public float minSafeTemp = -10f;    
    public float maxSafeTemp = 70f;     
    public float extremeTempDamageRate = 15f; 
    private float targetTemp; 

    [Header("Ссылки")]
    public CMF.AdvancedWalkerController movementController;
    /// <summary>
    /// Cold slowdown and recovery are measured against this speed, captured in Start.
    /// </summary>
    private float defaultSpeed;

    void Start()
    {
        currentHealth = maxHealth;
        currentTemp = defaultRoomTemp;
        targetTemp = defaultRoomTemp;
        
        if (movementController != null)
        {
            defaultSpeed = movementController.movementSpeed;
        }
    }

    void Update()
    {
        // At rate 2 and 60 fps, about 3.3% of the gap closes each frame.
        currentTemp = Mathf.Lerp(currentTemp, targetTemp, Time.deltaTime * 2f);

        HandleTemperatureEffects();
        HandleHaloRegen();
    }

    public void SetEnvironmentTemperature(float temp)
    {
        targetTemp = temp;
    }

    private void HandleTemperatureEffects()
    {
        if (currentTemp < minSafeTemp || currentTemp > maxSafeTemp)
        {
            // Scaled by deltaTime, so the default drain is 15 health per second at any frame rate.
            TakeDamage(extremeTempDamageRate * Time.deltaTime);
        }

        if (movementController != null)
        {
            if (currentTemp < minSafeTemp)
            {
                // Eases toward 40% of the captured speed, then back toward full speed once no
                // longer cold.
                movementController.movementSpeed = Mathf.Lerp(movementController.movementSpeed, defaultSpeed * 0.4f, Time.deltaTime * 5f);
            }
            else
            {
                movementController.movementSpeed = Mathf.Lerp(movementController.movementSpeed, defaultSpeed, Time.deltaTime * 5f);
            }
        }
    }

    public void TakeDamage(float amount)
    {
        // Ignoring damage at zero means Die is requested once per death. ResetVitals lifts the
        // block.
        if (currentHealth <= 0) return;

        currentHealth -= amount;
        lastDamageTime = Time.time;

        if (currentHealth <= 0)
        {
            currentHealth = 0f;
            PlayerDeathHandler death = GetComponent<PlayerDeathHandler>();
            if (death != null)
            {
                death.Die("Вызвано из другого скрипта (без указания причины)");
            }
        }
    }

    private void HandleHaloRegen()
    {
        if (currentHealth <= 0) return;

        // With the defaults, regen starts 3 s after the last damage at 25 per second, so going
        // from 50 to 100 takes 2 s.
        if (Time.time > lastDamageTime + regenDelay && currentHealth < maxHealth)
        {
            currentHealth += regenRate * Time.deltaTime;
            if (currentHealth > maxHealth) currentHealth = maxHealth;
        }
    }

    public void ResetVitals()
    {
        currentHealth = maxHealth;
        // currentTemp itself is untouched and eases back over the following frames.
        targetTemp = defaultRoomTemp;
    }
}
