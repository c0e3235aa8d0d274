/*
 * Turns magnet hits on this trigger into launches of a linked bucket, and counts a second hit
 * inside a short window as a combo. Each accepted hit plays a sound, tilts the lever, punches the
 * gong and hands the magnet back to its owner. The first hit launches the bucket at power 1 and
 * starts the combo timer. A hit from a different magnet before the timer ends stops it and
 * relaunches at power 2. The bucket later calls SyncReturnLever so the lever eases back over the
 * same time as its descent.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class HighStrikerGong : MonoBehaviour
{
    [Header("Ссылки")]
    public MovingBucket targetBucket;
    public Transform visualGong;
    public Transform leverPivot;

    [Header("Настройки")]
    public float comboWindowDuration = 0.5f;
    [Tooltip("Минимальная скорость магнита в воздухе, чтобы триггер сработал")]
    public float minimumFlyVelocity = 5f; 

    [Header("Углы Рычага")]
    public Vector3 lightLeverRotation = new Vector3(15f, 0, 0);
    public Vector3 heavyLeverRotation = new Vector3(40f, 0, 0);
    public float leverHitDuration = 0.1f;

    [Header("Аудио")]
    public AudioSource gongAudioSource;
    public AudioClip lightHitSound;
    public AudioClip heavyHitSound;

    private Vector3 initialLeverRotation;
    private Coroutine comboCoroutine;
    private Magnet firstHitMagnet;

    void Start()
    {
        // The resting angle is stored once, so each hit and each return is measured from it rather
        // than from wherever a tween left the lever.
        if (leverPivot != null) initialLeverRotation = leverPivot.localEulerAngles;
    }

    void OnTriggerEnter(Collider other)
    {
        // Hits are refused while the bucket is not Idle, except during an open combo window, so a
        // second hit can still land while the bucket is rising.
        Debug.Log($"[ГОНГ] В триггер влетело: {other.gameObject.name}");

        // 1. Проверка состояния ковша
        if (targetBucket != null && targetBucket.currentState != MovingBucket.BucketState.Idle && comboCoroutine == null)
        {
            Debug.Log("[ГОНГ] Игнор: Ковш сейчас занят.");
            return;
        }

        Magnet magnet = other.GetComponentInParent<Magnet>();
        
        if (magnet == null)
        {
            Debug.Log("[ГОНГ] Игнор: Это не магнит.");
            return;
        }

        // Stops one magnet from scoring both hits of a combo; the field is cleared when the window
        // expires or the combo fires.
        if (magnet == firstHitMagnet)
        {
            Debug.Log("[ГОНГ] Игнор: Этот же магнит уже ударял.");
            return;
        }

        Debug.Log($"[ГОНГ] УСПЕХ! Магнит {magnet.name} засчитан!");

        // A running timer means a first hit landed within comboWindowDuration, so this hit
        // completes the combo.
        bool isComboHit = comboCoroutine != null;
        PlayHitEffect(isComboHit);

        if (magnet.Owner != null)
        {
            magnet.Owner.ForceReturnMagnet(magnet);
        }

        // Without a bucket the hit still plays its effects and returns the magnet, but no combo
        // state is kept.
        if (targetBucket == null) return;

        if (!isComboHit) 
        {
            firstHitMagnet = magnet;
            targetBucket.ActivateBucket(1); 
            comboCoroutine = StartCoroutine(ComboWindowTimer());
        }
        else 
        {
            // ActivateBucket(2) kills the power-1 ride and starts a new climb to level2Point from
            // wherever the bucket is now.
            StopCoroutine(comboCoroutine);
            comboCoroutine = null;
            firstHitMagnet = null;
            targetBucket.ActivateBucket(2); 
        }
    }

    IEnumerator ComboWindowTimer()
    {
        yield return new WaitForSeconds(comboWindowDuration);
        // When the window expires, the next hit starts a fresh power-1 launch and the same magnet
        // may score again.
        comboCoroutine = null;
        firstHitMagnet = null; 
    }

    void PlayHitEffect(bool isCombo)
    {
        if (gongAudioSource)
        {
            gongAudioSource.pitch = Random.Range(0.95f, 1.05f);
            gongAudioSource.PlayOneShot(isCombo ? heavyHitSound : lightHitSound);
        }

        if (leverPivot)
        {
            // Kills any running lever tween so a quick second hit or an ongoing return doesn't
            // fight the new rotation.
            leverPivot.DOKill();
            Vector3 targetRot = isCombo ? heavyLeverRotation : lightLeverRotation;
            leverPivot.DOLocalRotate(initialLeverRotation + targetRot, leverHitDuration).SetEase(Ease.OutExpo);
        }

        if (visualGong)
        {
            visualGong.DOPunchPosition(Vector3.up * 0.1f, 0.2f, 10, 1);
        }
    }

    public void SyncReturnLever(float duration)
    {
        if (leverPivot)
        {
            leverPivot.DOKill();
            leverPivot.DOLocalRotate(initialLeverRotation, duration).SetEase(Ease.InOutSine);
        }
    }
}
