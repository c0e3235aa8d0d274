/*
 * Tracks coal bodies inside a trigger volume, tilts a bucket pivot according to how close the
 * count is to the required amount, and slides a front blocker closed when the bucket fills and
 * back open when it drops below. Each enter or exit of a Coal-tagged rigidbody updates a list and
 * then calls UpdateBucketState, which also reports the count to the puzzle manager. Once the
 * manager reports the puzzle solved, the bucket stops tilting, reporting and moving its blocker.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class CoalBucket : MonoBehaviour
{
    [Header("Связь с системой")]
    public PachinkoPuzzleManager puzzleManager;
    public bool isLeftBucket;

    [Header("Настройки Угля")]
    public int requiredCoalAmount = 3;
    /// <summary>
    /// Holds each rigidbody once; the Contains check on enter keeps a body with several colliders
    /// from being counted twice.
    /// </summary>
    private List<Rigidbody> coalInBucket = new List<Rigidbody>();
    private bool isFull = false;

    [Header("Визуальный наклон (DOTween)")]
    public Transform bucketPivot;
    public Vector3 rotationAxis = new Vector3(1f, 0f, 0f); 
    public float maxTiltAngle = 30f; 
    public float tiltDuration = 0.4f;

    [Header("Заслонка (Блокиратор)")]
    public Transform frontBlocker;
    [Tooltip("На сколько метров сдвинуть заслонку в МИРЕ (например: 0, 1.5, 0 = ровно вверх)")]
    public Vector3 blockerClosedOffset = new Vector3(0f, 1.5f, 0f); 
    public float blockerDuration = 0.5f;
    private Vector3 blockerOpenPosition;

    private void Start()
    {
        // The blocker starts open; it moves to this position or to this plus the offset.
        if (frontBlocker != null) blockerOpenPosition = frontBlocker.position;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Coal"))
        {
            Rigidbody rb = other.attachedRigidbody;
            if (rb != null && !coalInBucket.Contains(rb))
            {
                coalInBucket.Add(rb);
                UpdateBucketState();
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Coal"))
        {
            Rigidbody rb = other.attachedRigidbody;
            if (rb != null && coalInBucket.Contains(rb))
            {
                coalInBucket.Remove(rb);
                UpdateBucketState();
            }
        }
    }

    private void UpdateBucketState()
    {
        // The bucket's tilt and blocker freeze in whatever state they had when the puzzle was
        // solved.
        if (puzzleManager != null && puzzleManager.IsSolved) return;

        int count = coalInBucket.Count;

        // ВИЗУАЛЬНЫЙ НАКЛОН ЯЩИКА (Трюк с Clamp01)
        float amountPercent = Mathf.Clamp01((float)count / requiredCoalAmount);
        float targetAngle = maxTiltAngle * amountPercent; 
        
        bucketPivot.DOLocalRotate(rotationAxis * targetAngle, tiltDuration).SetEase(Ease.OutBounce);

        // СВЯЗЬ С ГОЛОВОЛОМКОЙ
        if (puzzleManager != null)
        {
            puzzleManager.ReportCoalCountChanged(isLeftBucket, count, requiredCoalAmount);
        }

        // ЗАКРЫТИЕ ИЛИ ОТКРЫТИЕ ЗАСЛОНКИ
        // The blocker moves only when the bucket turns full or stops being full.
        if ((count >= requiredCoalAmount) == isFull) return;
        isFull = count >= requiredCoalAmount;
        if (isFull)
        {
            CloseBucket();
        }
        else 
        {
            if (frontBlocker != null)
            {
                // Мировые координаты
                frontBlocker.DOMove(blockerOpenPosition, blockerDuration)
                            .SetEase(Ease.InQuad); 
            }
        }
    }

    /// <summary>
    /// Moves the blocker in world space to the open position recorded in Start plus
    /// blockerClosedOffset, so the offset is measured from that starting point, not from wherever
    /// the blocker currently is.
    /// </summary>
    private void CloseBucket()
    {
        if (frontBlocker != null)
        {
            frontBlocker.DOMove(blockerOpenPosition + blockerClosedOffset, blockerDuration)
                        .SetEase(Ease.OutBack); 
        }
    }
}
