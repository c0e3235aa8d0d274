/*
 * Receives coal counts from two buckets and turns them into progress on two props. One bucket's
 * count rotates a bridge and the other's moves a door toward a marker point;
 * leftBucketControlsBridge decides which bucket does which. Each report also records whether that
 * bucket is full. When both are full at once, the puzzle is marked solved, every spawner is
 * stopped, and later reports are ignored.
 */
using UnityEngine;
using DG.Tweening;

public class PachinkoPuzzleManager : MonoBehaviour
{
    [Header("Настройки Реверс-Двери")]
    public Transform blockingDoor;
    [Tooltip("Создай пустышку там, где дверь ПОЛНОСТЬЮ ОТКРЫТА (опущена), и закинь сюда")]
    public Transform doorOpenedPoint;
    
    [Header("Настройки Моста")]
    public Transform bridge;
    public Vector3 bridgeStartRotation = new Vector3(0f, 0f, 0f);
    public Vector3 bridgeFinalRotation = new Vector3(0f, 90f, 0f);
    [Range(0.1f, 0.9f)]
    public float finalBridgeStepPercentage = 0.6f; 
    
    [Header("Трубы (Спавнеры)")]
    public HorizontalCoalSpawner[] spawners;

    [Header("Правила Головоломки")]
    [Tooltip("Какой ковш крутит мост? (Левый = true, Правый = false. Второй будет открывать дверь)")]
    public bool leftBucketControlsBridge = true;

    private bool isLeftFilled = false;
    private bool isRightFilled = false;
    public bool IsSolved { get; private set; } = false;
    
    private Vector3 doorStartPosition;

    void Start()
    {
        // The door's starting position is the closed end of its travel; MoveDoorStep interpolates
        // from it.
        if (blockingDoor != null) doorStartPosition = blockingDoor.position;
    }

    public void ReportCoalCountChanged(bool isLeftBucket, int currentCoal, int requiredCoal)
    {
        if (IsSolved) return;

        bool isFull = currentCoal >= requiredCoal;
        if (isLeftBucket) isLeftFilled = isFull;
        else isRightFilled = isFull;

        // Разбиваем логику: один ковш крутит мост, другой двигает дверь
        if (isLeftBucket == leftBucketControlsBridge)
        {
            RotateBridgeStep(currentCoal, requiredCoal);
        }
        else
        {
            MoveDoorStep(currentCoal, requiredCoal);
        }

        CheckWinCondition();
    }

    private void RotateBridgeStep(int current, int required)
    {
        if (bridge == null) return;
        
        float progress = 0f;

        if (current >= required) {
            progress = 1f; 
        }
        else if (current > 0) {
            // Below full, each coal adds an equal step, and the remaining
            // finalBridgeStepPercentage is saved for the last coal. Example: required 3 and 0.6
            // gives a step of 0.2, so counts 1, 2 and 3 map to 0.2, 0.4 and 1.0. This branch only
            // runs when current is between 1 and required-1, so required is at least 2 here.
            float step = (1f - finalBridgeStepPercentage) / (required - 1);
            progress = current * step; 
        }

        Vector3 targetRot = Vector3.Lerp(bridgeStartRotation, bridgeFinalRotation, progress);
        // Killing the running tween first lets each new count replace the previous motion instead
        // of stacking on it.
        bridge.DOKill();
        bridge.DOLocalRotate(targetRot, 1.5f).SetEase(Ease.OutBounce);
    }

    private void MoveDoorStep(int current, int required)
    {
        if (blockingDoor == null || doorOpenedPoint == null) return;

        // Example: 2 of 4 coals puts the door halfway between its start and doorOpenedPoint;
        // overfilling stays at the marker.
        float progress = Mathf.Clamp01((float)current / required);
        Vector3 targetPos = Vector3.Lerp(doorStartPosition, doorOpenedPoint.position, progress);
        
        blockingDoor.DOKill();
        blockingDoor.DOMove(targetPos, 1.5f).SetEase(Ease.OutBounce);
    }

    private void CheckWinCondition()
    {
        if (isLeftFilled && isRightFilled && !IsSolved)
        {
            IsSolved = true;
            
            foreach (var spawner in spawners)
            {
                if (spawner != null) spawner.StopSpawning();
            }
            
            Debug.Log("Головоломка решена! Мост сведен, дверь открыта, трубы остановлены.");
        }
    }
}
