/*
 * Each frame, rays are cast up and down from the CharacterController's centre and the free
 * distance they find is added up. If the sum is below minSurvivalHeight, the player dies through
 * PlayerDeathHandler. RequireComponent makes sure both components exist, and Start caches them.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(PlayerDeathHandler))]
public class PlayerCrushDetector : MonoBehaviour
{
    [Header("Настройки Раздавливания")]
    [Tooltip("Сколько метров пространства нужно игроку, чтобы выжить? Обычно чуть меньше высоты CharacterController (например, 1.5)")]
    public float minSurvivalHeight = 1.6f;

    [Tooltip("Какие слои считаются 'твердыми'? Обязательно ИСКЛЮЧИ слой самого игрока (например, Player) и слой триггеров!")]
    public LayerMask solidLayers = ~0; // По умолчанию все слои

    private CharacterController _cc;
    private PlayerDeathHandler _deathHandler;

    void Start()
    {
        _cc = GetComponent<CharacterController>();
        _deathHandler = GetComponent<PlayerDeathHandler>();
    }

    void Update()
    {
        Vector3 startPoint = transform.TransformPoint(_cc.center);

        float distUp = GetDistanceToObstacle(startPoint, Vector3.up);
        float distDown = GetDistanceToObstacle(startPoint, Vector3.down);

        // Each direction counts at most 5 m, so the sum is at most 10. For example, a ceiling 0.7
        // m above and a floor 0.8 m below give 1.5, which is under 1.6 and triggers death.
        float totalSpace = distUp + distDown;
        if (totalSpace < minSurvivalHeight)
        {
            Debug.LogWarning($"<color=red>[CRUSH DETECTOR] Игрока раздавило! Осталось места: {totalSpace}m</color>");
            _deathHandler.Die("Вызвано из другого скрипта (без указания причины)");
        }
    }

    private float GetDistanceToObstacle(Vector3 start, Vector3 dir)
    {
        if (Physics.Raycast(start, dir, out RaycastHit hit, 5f, solidLayers, QueryTriggerInteraction.Ignore))
        {
            // A hit on any object under the player's own root is ignored and counts as the full 5
            // m.
            if (hit.transform.root != transform.root)
            {
                return hit.distance;
            }
        }
        return 5f;
    }

    private void OnDrawGizmosSelected()
    {
        CharacterController cc = GetComponent<CharacterController>();
        if (cc != null)
        {
            Vector3 startPoint = transform.TransformPoint(cc.center);
            Gizmos.color = Color.cyan;
            // These 2 m rays start at the same centre point Update casts from; they only show
            // direction in the editor.
            Gizmos.DrawRay(startPoint, Vector3.up * 2f);
            Gizmos.DrawRay(startPoint, Vector3.down * 2f);
        }
    }
}
