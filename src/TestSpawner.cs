using UnityEngine;

public class TestSpawner : MonoBehaviour
{
    [Header("Настройки спавна")]
    [Tooltip("Кнопка для ручного спавна одного куба")]
    public KeyCode spawnKey = KeyCode.T;

    /// <summary>
    /// Zero or negative turns auto spawning off.
    /// </summary>
    [Tooltip("Интервал автоматического спавна в секундах (поставь 0, чтобы отключить автоспавн)")]
    public float autoSpawnInterval = 2f;
    
    [Tooltip("Точка, где появится куб. Если пусто — заспавнится прямо в самом спавнере.")]
    public Transform spawnPoint;

    private float timer = 0f;

    void Update()
    {
        // Ручной спавн по кнопке
        if (Input.GetKeyDown(spawnKey))
        {
            SpawnCube();
        }

        // Автоматический спавн по таймеру
        if (autoSpawnInterval > 0)
        {
            timer += Time.deltaTime;
            if (timer >= autoSpawnInterval)
            {
                SpawnCube();
                // Reset to zero rather than reduced by the interval, so each gap runs a frame's
                // fraction longer than set.
                timer = 0f;
            }
        }
    }

    void SpawnCube()
    {
        // Создаем примитив Куб
        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        
        // Ставим ему позицию: либо в указанную точку, либо в позицию спавнера
        Vector3 pos = spawnPoint != null ? spawnPoint.position : transform.position;
        
        cube.transform.position = pos;
        // The primitive is 1 unit, so this makes it 0.5.
        cube.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f); // Делаем 50 см для удобства

        // Добавляем Rigidbody, чтобы кубик начал взаимодействовать с ленточкой
        Rigidbody rb = cube.AddComponent<Rigidbody>();
        rb.mass = 1f;

        // Чтобы не захламлять пространство, сразу добавим автоудаление через 10 сек
        Destroy(cube, 10f);
    }
}
