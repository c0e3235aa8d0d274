using DG.Tweening;
using Unity.Cinemachine;
using UnityEngine;

public class TeaserDirector : MonoBehaviour
{
    [Tooltip("Закинь сюда твою тележку")]
    public CinemachineSplineCart ghostCart;
    [Tooltip("Длительность тизера")]
    public float duration = 4.5f;

    /// <summary>
    /// The target 1 is the path end only when the cart uses normalized position units. Late update
    /// moves the cart after other scene updates.
    /// </summary>
    void Start()
    {
        // Сбрасываем тележку в ноль на случай, если объект был где-то в сцене
        ghostCart.SplinePosition = 0f;

        // Запускаем DOTween полета вдоль сплайна
        DOTween.To(() => ghostCart.SplinePosition, 
                   x => ghostCart.SplinePosition = x, 
                   1f,                               
                   duration)                         
               .SetEase(Ease.InOutSine)                 
               .SetUpdate(UpdateType.Late);          
    }
}
