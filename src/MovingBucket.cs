/*
 * Drives a kinematic bucket through one scripted ride per launch. It rises to a height picked by
 * the power level and shakes at the top. It then moves to and shakes at each listed stop below
 * that height, and finally drops back to the start point. The whole ride is one DOTween sequence,
 * and currentState tracks it so the gong can refuse hits while the bucket is busy. When the rise
 * ends, the bucket tells the gong how long the rest of the ride lasts, so the lever's return
 * matches the descent.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody))]
public class MovingBucket : MonoBehaviour
{
    public enum BucketState { Idle, MovingUp, Holding, Returning }
    public BucketState currentState = BucketState.Idle;

    [Header("Связь")]
    public HighStrikerGong gong;

    [Header("Основные Точки")]
    [Tooltip("Самая нижняя точка (откуда начинает и куда всегда возвращается)")]
    public Transform startPoint;
    [Tooltip("Максимальная высота при 1 ударе")]
    public Transform level1Point;   
    [Tooltip("Максимальная высота при 2 ударах (Комбо)")]
    public Transform level2Point;
    
    [Header("Остановки при спуске")]
    [Tooltip("Один список всех остановок сверху вниз. Ковш сам пропустит те, до которых не долетел.")]
    public Transform[] dropPoints;           

    [Header("Тайминги и Тряска")]
    [Tooltip("Время полета вверх (до максимума)")]
    public float moveUpDuration = 1.0f;
    [Tooltip("Время движения между любыми двумя точками при спуске")]
    public float timeBetweenDropPoints = 0.5f;
    
    [Tooltip("Длительность одной тряски на остановке")]
    public float singleShakeDuration = 1.5f;
    public Vector3 shakeStrength = new Vector3(0.15f, 0f, 0.15f);
    public int shakeVibrato = 12; 

    private Rigidbody rb;
    private Sequence currentSequence;
    private Vector3 initialPosition; 

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // Kinematic, so the tweens place the body directly and forces don't push it; interpolation
        // smooths the motion between physics steps.
        rb.isKinematic = true;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        // Captured once here, so moving startPoint later doesn't change where the bucket returns.
        initialPosition = startPoint != null ? startPoint.position : transform.position;
    }

    public void ActivateBucket(int powerLevel)
    {
        // A new launch, such as a combo hit, cancels the current ride partway and starts again
        // from the current position.
        if (currentSequence != null) currentSequence.Kill();
        currentState = BucketState.MovingUp;

        // Any power below 2, including 0 or negative values, uses level1Point.
        Vector3 highestPoint = (powerLevel >= 2) ? level2Point.position : level1Point.position;

        // Оставляем только те точки, до которых ковш реально долетит ПО ЕГО СТАРТУ (ось Y)
        List<Transform> validDropPoints = new List<Transform>();
        foreach (Transform dp in dropPoints)
        {
            // Only stops strictly below the peak are kept, in array order, so the array must run
            // top to bottom.
            if (dp != null && dp.position.y < highestPoint.y)
            {
                validDropPoints.Add(dp);
            }
        }

        currentSequence = DOTween.Sequence();

        // 1. ПОЛЕТ ВВЕРХ
        currentSequence.Append(rb.DOMove(highestPoint, moveUpDuration).SetEase(Ease.OutBack, 1.1f))
            .AppendCallback(() => 
            {
                currentState = BucketState.Returning;
                // Equals the rest of the sequence: the top shake, each stop's move plus shake, and
                // the final move. For example, with a shake of 1.5, a move of 0.5 and two stops,
                // 1.5 + 2 × 2.0 + 0.5 = 6.0 seconds.
                float totalReturnTime = singleShakeDuration + (validDropPoints.Count * (timeBetweenDropPoints + singleShakeDuration)) + timeBetweenDropPoints;
                if (gong != null) gong.SyncReturnLever(totalReturnTime);
            });

        // 2. ТРЯСКА В ВЕРХНЕЙ ТОЧКЕ
        currentSequence.Append(transform.DOShakePosition(singleShakeDuration, shakeStrength, shakeVibrato, 90, false, true));

        // 3. СПУСК НИЖЕ (Только по тем точкам, которые мы отфильтровали)
        foreach (Transform p in validDropPoints)
        {
            currentSequence.Append(rb.DOMove(p.position, timeBetweenDropPoints).SetEase(Ease.InOutSine));
            currentSequence.Append(transform.DOShakePosition(singleShakeDuration, shakeStrength, shakeVibrato, 90, false, true));
        }

        // 4. ВОЗВРАТ В СТАРТ
        currentSequence.Append(rb.DOMove(initialPosition, timeBetweenDropPoints).SetEase(Ease.InOutSine))
            .AppendCallback(() => 
            {
                // Returns to Idle only after the final move, so the gong accepts a new launch
                // again.
                currentState = BucketState.Idle;
            });
    }
}
