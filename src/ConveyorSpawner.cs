using UnityEngine;

public class ConveyorSpawner : MonoBehaviour
{
    [Header("Что спавним")]
    public GameObject[] trashPrefabs; 
    
    [Header("Настройки")]
    public float spawnInterval = 3f; 
    public float randomOffset = 1f;

    [Header("Настройки вращения (Для Пачинко)")]
    [Tooltip("Если включено, объект не будет кувыркаться во все стороны")]
    public bool lockFlatRotation = true; 
    
    [Tooltip("Добавить случайный поворот как у колеса (работает, если Lock Flat Rotation включен)")]
    public bool randomSpin = true;

    void Start()
    {
        // With no prefabs, nothing is ever scheduled.
        if (trashPrefabs.Length > 0)
        {
            // The first spawn comes after 1 s, then one every spawnInterval seconds.
            InvokeRepeating(nameof(SpawnTrash), 1f, spawnInterval);
        }
    }

    void SpawnTrash()
    {
        // The integer Range excludes the max, so the index stays within the array.
        int randomIndex = UnityEngine.Random.Range(0, trashPrefabs.Length);
        GameObject objectToSpawn = trashPrefabs[randomIndex];

        // Позиция по ширине спавнера
        Vector3 randomPos = transform.position + (transform.right * UnityEngine.Random.Range(-randomOffset, randomOffset));

        Quaternion spawnRotation;

        if (lockFlatRotation)
        {
            // Берем оригинальный поворот префаба из его настроек в Unity
            spawnRotation = objectToSpawn.transform.rotation;

            // Если нужно, добавляем случайное кручение ТОЛЬКО вокруг оси Z (крутится как колесо на конвейере)
            if (randomSpin)
            {
                // Multiplying on the right spins about the prefab's local Z, not world Z.
                spawnRotation *= Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));
            }
        }
        else
        {
            // Полное кувырканье во все стороны
            spawnRotation = UnityEngine.Random.rotation;
        }

        Instantiate(objectToSpawn, randomPos, spawnRotation);
    }
}
