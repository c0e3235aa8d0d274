/*
 * Moves the gate from its start position to that position plus openOffset and back, turning each
 * gear by gearRotationAngle over the same duration and ease. Every call first kills the gate's and
 * gears' running tweens, so a new command takes over from wherever they stopped.
 */
using UnityEngine;
using DG.Tweening;

public class Portcullis : MonoBehaviour
{
    [Header("Настройки ворот")]
    [Tooltip("На сколько координат ворота сдвинутся при открытии")]
    [SerializeField] private Vector3 openOffset = new Vector3(0f, 4f, 0f); 
    [Tooltip("Время открытия/закрытия в секундах")]
    [SerializeField] private float animationDuration = 1f;
    [SerializeField] private Ease moveEase = Ease.InOutQuad;

    [Header("Механика: Шестеренки")]
    [Tooltip("Ссылки на объекты шестеренок по бокам")]
    [SerializeField] private Transform[] gears;
    [Tooltip("Ось вращения (обычно 1 по оси Z или X)")]
    [SerializeField] private Vector3 rotationAxis = new Vector3(0, 0, 1);
    [Tooltip("На сколько градусов повернутся шестеренки за весь путь ворот")]
    [SerializeField] private float gearRotationAngle = 180f;

    private Vector3 closedPosition;
    private Tween moveTween;

    void Start()
    {
        // Запоминаем самую первую позицию ворот как "закрытую"
        closedPosition = transform.position;
    }

    public void OpenGate()
    {
        // The new tween starts from the current position, so a reversal mid-way still lasts the
        // full animationDuration.
        if (moveTween != null) moveTween.Kill(); // Прерываем, если кнопку нажали несколько раз
        KillGearTweens();

        Vector3 targetPosition = closedPosition + openOffset;
        moveTween = transform.DOMove(targetPosition, animationDuration).SetEase(moveEase);
        
        AnimateGears(gearRotationAngle);
    }

    public void CloseGate()
    {
        if (moveTween != null) moveTween.Kill();
        KillGearTweens();

        moveTween = transform.DOMove(closedPosition, animationDuration).SetEase(moveEase);
        AnimateGears(-gearRotationAngle);
    }

    private void AnimateGears(float targetAngle)
    {
        if (gears == null || gears.Length == 0) return; // Если шестеренки не подключены - пропускаем

        // An axis of (0,0,1) and 180 degrees gives (0,0,180), added to the gear's local rotation.
        Vector3 targetRotation = rotationAxis.normalized * targetAngle;

        foreach (Transform gear in gears)
        {
            if (gear != null)
            {
                gear.DORotate(targetRotation, animationDuration, RotateMode.LocalAxisAdd)
                    .SetEase(moveEase)
                    .SetLink(gear.gameObject); // Если шестеренка удалится, твин автоматически умрет
            }
        }
    }

    // Вспомогательный метод для остановки вращения шестеренок
    private void KillGearTweens()
    {
        if (gears == null) return;
        foreach (Transform gear in gears)
        {
            // Kills the tweens whose target is this gear's transform, which is the target the
            // DORotate in AnimateGears uses.
            if (gear != null) gear.DOKill();
        }
    }
}
