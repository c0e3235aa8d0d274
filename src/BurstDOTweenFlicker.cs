using System.Collections;
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(Light))]
public class BurstDOTweenFlicker : MonoBehaviour
{
    private Light spotlight;

    [Header("Базовое состояние")]
    public float normalIntensity = 5f;
    [Header("Настройки приступа мерцания")]
    public float minFlickerIntensity = 0f;

    [Header("Задержка (в секундах)")]
    public float minWaitTime = 10f;
    public float maxWaitTime = 15f;

    /// <summary>
    /// Integer Random.Range excludes the max, so bursts run 3 to 7 steps with these defaults.
    /// </summary>
    public int minFlickersInBurst = 3;
    public int maxFlickersInBurst = 8;
    public float minFlickerDuration = 0.05f;
    public float maxFlickerDuration = 0.15f;

    private void Start()
    {
        spotlight = GetComponent<Light>();
        spotlight.intensity = normalIntensity;

        StartCoroutine(FlickerRoutine());
    }

    private IEnumerator FlickerRoutine()
    {
        // Runs for the object's lifetime. Each burst ends back at normalIntensity before the next
        // pause is drawn.
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(minWaitTime, maxWaitTime));

            // 1. Определяем, сколько всплесков (редких дерганий) будет в этом приступе
            int flickersInBurst = Random.Range(minFlickersInBurst, maxFlickersInBurst);

            // 2. Создаем одну длинную Последовательность (Sequence) для всего приступа
            Sequence flickerSequence = DOTween.Sequence();

            // 3. Строим цепочку: [тьма -> свет] -> [тьма -> свет] -> ...
            for (int i = 0; i < flickersInBurst; i++)
            {
                // Each step targets a random level between minFlickerIntensity and
                // normalIntensity, so some steps barely dim.
                float downIntensity = Random.Range(minFlickerIntensity, normalIntensity);
                float downDuration = Random.Range(minFlickerDuration, maxFlickerDuration);

                // Добавляем в цепочку: тьма -> светлее
                flickerSequence.Append(spotlight.DOIntensity(downIntensity, downDuration).SetEase(Ease.Flash));
            }

            // 4. Финальный всплеск перед возвращением в базу
            flickerSequence.Append(spotlight.DOIntensity(normalIntensity, 0.2f));

            // 5. ИГРАЕМ! Корутина тут же остановится и будет ждать полного окончания
            // всего приступа (чтобы свет вернулся на место), перед тем как выбрать новую паузу.
            yield return flickerSequence.WaitForCompletion();
        }
    }

    // Страховка
    private void OnDestroy()
    {
        // Kills tweens whose target is this light, so a running burst stops touching it once the
        // object is gone.
        spotlight.DOKill();
    }
}
