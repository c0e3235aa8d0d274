using UnityEngine;

/// <summary>
/// Temperature falls from centerTemperature in the core to edgeTemperature at the box faces. It is
/// written to PlayerVitals on every stay step.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class TemperatureBoxZone : MonoBehaviour
{
    [Header("Настройки температуры")]
    public float edgeTemperature = 20f;
    
    public float centerTemperature = 120f;
    
    [Tooltip("Размер эпицентра (от 0 до 1). 0 - точка в центре, 1 - вся коробка горячая.")]
    [Range(0f, 0.99f)]
    public float coreSize = 0.2f;
    
    // Визуальные настройки для Gizmos (необязательно, но удобно)
    [Header("Настройки Gizmos (Отображение)")]
    public bool showGizmos = true;
    public float dangerTempLimit = 70f;   // Предел перегрева
    public float coldDangerLimit = -10f;  // Предел холода

    private BoxCollider boxCollider;

    void Start()
    {
        boxCollider = GetComponent<BoxCollider>();
        // Forced to trigger so OnTriggerStay and OnTriggerExit fire whatever the inspector says.
        boxCollider.isTrigger = true;
    }

    // Мы используем OnTriggerStay, так как игрок постоянно движется внутри зоны.
    // Это гарантирует, что температура корректно перезапишется в PlayerVitals в каждом кадре.
    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // PlayerVitals must sit on the same object as the Player-tagged collider.
            PlayerVitals vitals = other.GetComponent<PlayerVitals>();
            if (vitals != null)
            {
                // Dividing by half of size only works because InverseTransformPoint removes the
                // object's scale along with position and rotation.
                if (boxCollider == null) boxCollider = GetComponent<BoxCollider>();

                // 1. Переводим позицию игрока в локальную систему координат коробки
                Vector3 localPos = transform.InverseTransformPoint(other.transform.position);
                
                // 2. Смещаем локальную точку относительно геометрического центра коллайдера
                Vector3 relativeLocalPos = localPos - boxCollider.center;

                // 3. Вычисляем, как далеко игрок находится от ГРАНИ коробки
                // Мы нормализуем отклонение от центра, деля его на полуразмер бокса по каждой оси.
                // Результат: 0.0 = игрок в геометрическом центре, 1.0 = игрок касается любой из стенок/потолка/пола.
                float xMax = boxCollider.size.x * 0.5f;
                float yMax = boxCollider.size.y * 0.5f;
                float zMax = boxCollider.size.z * 0.5f;

                // Example: size.x 10 with the player 4 to the side of the center gives 0.8. A zero
                // size on any axis divides by zero.
                float xProgress = Mathf.Abs(relativeLocalPos.x) / xMax;
                float yProgress = Mathf.Abs(relativeLocalPos.y) / yMax;
                // The largest ratio wins, so bands of equal temperature are nested boxes, not
                // spheres.
                float zProgress = Mathf.Abs(relativeLocalPos.z) / zMax;

                // За "грань" коробки отвечает самая удаленная от центра ось
                float boundaryProgress = Mathf.Max(xProgress, yProgress, zProgress);

                // 4. ОПРЕДЕЛЯЕМ ВЕСА ПАРАМЕТРОВ:
                // t = 0.0 (в ядре) -> 100% температуры центра
                // t = 1.0 (на грани) -> 100% температуры края
                float spatialWeight = 0f;

                // Если игрок находится в ядре, выдаем чистую температуру центра
                if (boundaryProgress <= coreSize)
                {
                    // Core and outer band meet at weight 0, so temperature is continuous at the
                    // core edge. Outside the core: coreSize 0.2 and progress 0.6 give weight 0.5,
                    // so 120 and 20 give 70. Progress above 1 stays at the edge temperature.
                    spatialWeight = 0f;
                }
                else
                {
                    // Иначе плавно (линейно) масштабируем вес от 0 до 1 по пути от границы ядра к грани коробки
                    spatialWeight = Mathf.InverseLerp(coreSize, 1f, boundaryProgress);
                }

                // 5. ФИНАЛЬНЫЙ ИТОГ: Чистая линейная интерполяция за одно вычисление
                float finalTemp = Mathf.Lerp(centerTemperature, edgeTemperature, spatialWeight);

                // Применяем к ПЛЕЕРУ
                vitals.SetEnvironmentTemperature(finalTemp);
            }
        }
    }

    // Когда игрок выходит из зоны, возвращаем стандартную комфортную температуру
    void OnTriggerExit(Collider other)
    {
        // Leaving one zone resets to the default even inside an overlapping zone, until that
        // zone's next stay step writes again.
        if (other.CompareTag("Player"))
        {
            PlayerVitals vitals = other.GetComponent<PlayerVitals>();
            if (vitals != null)
            {
                // Сбрасываем текущую температуру сектора на базу из PlayerVitals
                vitals.SetEnvironmentTemperature(vitals.defaultRoomTemp);
            }
        }
    }
}
