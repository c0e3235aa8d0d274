using System.Linq;
using UnityEngine;

/// <summary>
/// Координатор сброса для всех поршней. Воспроизводит звук сброса когда все поршни закрываются.
/// </summary>
public class PistonResetCoordinator : MonoBehaviour
{
    [Header("References")]
    public PistonController[] pistons;       // Все поршни для отслеживания

    public AudioClip resetClip;           // Звук сброса поршней
    [Range(0f, 1f)] public float volume = 1f; // Громкость воспроизведения

    // Private
    private bool wasInGlobalReset = false;   // Для определения начала глобального сброса

    void Update()
    {
        if (pistons == null || pistons.Length == 0)
            return;

        // Получаем параметры цикла из первого поршня (все одинаковые)
        PistonController firstPiston = pistons[0];
        // The period is rebuilt from the first piston only. This relies on all pistons sharing
        // their timing and reset time.
        float cycleLength = firstPiston.activeCycleLength + firstPiston.globalResetTime;

        // Вычисляем время с учетом наименьшего смещения фазы
        float t = (Time.time + pistons.Min(p => p.phaseOffset)) % cycleLength;

        // Проверяем, все ли поршни в периоде сброса
        bool isGlobalReset = t >= firstPiston.activeCycleLength;

        // Проверяем начало глобального сброса
        if (isGlobalReset && !wasInGlobalReset)
        {
            // Edge-triggered: the sound plays once on entering the reset window, not on every
            // frame inside it.
            wasInGlobalReset = true;
            PlayResetSound();
        }
        else if (!isGlobalReset && wasInGlobalReset)
        {
            wasInGlobalReset = false;
        }
    }

    /// <summary>
    /// Воспроизводит звук сброса в позиции каждого поршня
    /// </summary>
    void PlayResetSound()
    {
        if (resetClip == null || pistons.Length == 0)
            return;

        // Воспроизводим звук в позиции каждого поршня
        foreach (var piston in pistons)
        {
            // One clip per piston, so N pistons give N overlapping sounds.
            AudioSource.PlayClipAtPoint(resetClip, piston.transform.position, volume);
        }
    }
}
