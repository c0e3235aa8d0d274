/*
 * Spawns coal prefabs at a fixed interval from a small random disk around this transform and
 * launches each along the spawner's forward axis with a random impulse. Spawning runs in one
 * coroutine, started either in Start when startActive is set or by an external StartSpawning call;
 * StopSpawning ends it.
 */
using UnityEngine;
using System.Collections;

public class HorizontalCoalSpawner : MonoBehaviour
{
    [Header("Настройки Спавнера")]
    public GameObject coalPrefab;
    public float spawnInterval = 2f;
    [Tooltip("Если выключено, спавнер ждет вызова StartSpawning() от рычага")]
    public bool startActive = false;

    [Header("Выталкивание (Импульс)")]
    public float minForce = 800f;
    public float maxForce = 1200f;

    [Header("Живая физика")]
    public float spawnRadius = 0.2f;

    private Coroutine spawnCoroutine;

    void Start()
    {
        // Спавнер сам запустится, ТОЛЬКО если на нем стоит галочка
        if (startActive)
        {
            StartSpawning();
        }
    }

    public void StartSpawning()
    {
        // The stored coroutine handle means a second call while already running starts nothing.
        if (spawnCoroutine == null && coalPrefab != null)
        {
            spawnCoroutine = StartCoroutine(SpawnRoutine());
        }
    }

    public void StopSpawning()
    {
        if (spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
            // Clearing the handle lets StartSpawning run again later.
            spawnCoroutine = null;
        }
    }

    IEnumerator SpawnRoutine()
    {
        while (true)
        {
            SpawnCoal();
            yield return new WaitForSeconds(spawnInterval);
        }
    }

    void SpawnCoal()
    {
        // The disk lies in the transform's right/up plane, so coal starts offset sideways and
        // vertically but not along the launch direction.
        Vector2 randomCircle = Random.insideUnitCircle * spawnRadius;
        Vector3 spawnPosition = transform.position + (transform.right * randomCircle.x) + (transform.up * randomCircle.y);

        GameObject newCoal = Instantiate(coalPrefab, spawnPosition, transform.rotation);
        Rigidbody rb = newCoal.GetComponent<Rigidbody>();

        if (rb != null)
        {
            // With the defaults each coal gets an impulse between 800 and 1200, applied instantly
            // as a change of momentum.
            float randomForce = Random.Range(minForce, maxForce);
            rb.AddForce(transform.forward * randomForce, ForceMode.Impulse);
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, spawnRadius);

        Gizmos.color = Color.red;
        Gizmos.DrawRay(transform.position, transform.forward * 2f);
    }
}
