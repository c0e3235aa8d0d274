/*
 * Drives a two-pincer claw with DOTween. OpenClaw moves the pincers back to the positions recorded
 * in Start, turns the gears one way and starts a looping hum; CloseClaw moves the pincers by their
 * offsets from those same positions, turns the gears back by the same amount, stops the hum and
 * plays a clang. The tweens are kept in fields so that each call can cancel the one before it.
 * Start must run before either call, because the open positions are read there.
 */
using DG.Tweening;
using UnityEngine;

public class MagnetClawAnim : MonoBehaviour
{
    [Header("Детали механизма (Рельсы)")]
    public Transform topPincer;
    public Transform bottomPincer;
    public Transform topGear;
    public Transform bottomGear;

    [Header("Смещение при СЖАТИИ (НАСТРОЙ В ИНСПЕКТОРЕ)")]
    public Vector3 topCloseOffset;
    public Vector3 bottomCloseOffset;

    [Header("Вращение шестеренок")]
    public Vector3 topGearSpinRot = new Vector3(0, 0, 90);
    public Vector3 bottomGearSpinRot = new Vector3(0, 0, -90);

    [Header("Настройки")]
    public float animDuration = 0.2f;

    [Header("Аудио Клешни")]
    public AudioSource clawAudio;

    [Tooltip("Звук раскрытия механизмов перед броском/ловлей")]
    public AudioClip openSound;

    [Tooltip("Звук жесткого захлопывания металла")]
    public AudioClip closeSound;

    [Tooltip("Зацикленный гул моторов/напряжения")]
    public AudioClip waitingLoopSound;

    [Tooltip("Звук взаимодействия клешней с рычагом/кнопкой")]
    public AudioClip interactSound;
    [Range(0f, 1f)]
    public float interactSoundVolume = 1f;

    private Vector3 topOpenPos;
    private Vector3 bottomOpenPos;

    private Tween tTween, bTween;
    private Tween tgTween, bgTween;

    void Start()
    {
        // The prefab pose counts as open; the closed target is this pose plus the offset, so a
        // zero offset leaves a pincer still when it closes.
        if (topPincer) topOpenPos = topPincer.localPosition;
        if (bottomPincer) bottomOpenPos = bottomPincer.localPosition;
    }

    public void OpenClaw()
    {
        // Running tweens are killed first so that an open interrupted by a close, or the reverse,
        // does not fight. The new tween starts from wherever the part stopped; the gears' relative
        // turns are completed first, so no part of a turn is lost.
        tTween?.Kill(); bTween?.Kill();
        tgTween?.Kill(true); bgTween?.Kill(true);

        if (topPincer)
            tTween = topPincer.DOLocalMove(topOpenPos, animDuration).SetEase(Ease.OutBack);
        if (bottomPincer)
            bTween = bottomPincer.DOLocalMove(bottomOpenPos, animDuration).SetEase(Ease.OutBack);

        if (topGear)
            tgTween = topGear.DOLocalRotate(topGearSpinRot, animDuration, RotateMode.LocalAxisAdd).SetEase(Ease.OutCubic);
        if (bottomGear)
            bgTween = bottomGear.DOLocalRotate(bottomGearSpinRot, animDuration, RotateMode.LocalAxisAdd).SetEase(Ease.OutCubic);

        if (clawAudio != null)
        {
            if (openSound)
                clawAudio.PlayOneShot(openSound);

            // Запускаем зацикленный гул
            if (waitingLoopSound)
            {
                // This replaces whatever clip the source held; PlayOneShot does not use that clip,
                // so the open sound and the hum play together.
                clawAudio.clip = waitingLoopSound;
                clawAudio.loop = true;
                clawAudio.Play();
            }
        }
    }

    public void CloseClaw()
    {
        tTween?.Kill(); bTween?.Kill();
        tgTween?.Kill(true); bgTween?.Kill(true);

        if (topPincer)
            tTween = topPincer.DOLocalMove(topOpenPos + topCloseOffset, animDuration).SetEase(Ease.OutBounce);
        if (bottomPincer)
            bTween = bottomPincer.DOLocalMove(bottomOpenPos + bottomCloseOffset, animDuration).SetEase(Ease.OutBounce);

        if (topGear)
            tgTween = topGear.DOLocalRotate(-topGearSpinRot, animDuration, RotateMode.LocalAxisAdd).SetEase(Ease.OutCubic);
        if (bottomGear)
            bgTween = bottomGear.DOLocalRotate(-bottomGearSpinRot, animDuration, RotateMode.LocalAxisAdd).SetEase(Ease.OutCubic);

        if (clawAudio != null)
        {
            clawAudio.Stop();           // Выключаем зацикленный гул
            // Looping is cleared here and is only set again in OpenClaw just before the next hum
            // starts.
            clawAudio.loop = false;

            if (closeSound)
                clawAudio.PlayOneShot(closeSound); // Жесткое захлопывание металла
        }
    }

    public void PlayInteractSound()
    {
        if (clawAudio != null && interactSound != null)
        {
            // Played as a one-shot on the same source, so it sounds over the hum without replacing
            // its clip.
            clawAudio.PlayOneShot(interactSound, interactSoundVolume);
        }
    }
}
