/*
 * Catches a flying magnet in a trigger, pulls it into a fixed spot and uses it to jam the linked
 * press. On entry the magnet is deactivated and marked busy, then tweened over snapDuration to
 * snapPoint or to this transform. Unless keepFlightRotation is set it is also turned to the target
 * rotation with a random roll, and then it is handed to HydraulicPress.JamPiston.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(Collider))]
public class PistonJamSlot : MonoBehaviour
{
    [Tooltip("Ссылка на поршень, который нужно заклинить")]
    public HydraulicPress attachedPress; 

    [Header("Настройки магничивания")]

    [Tooltip("Точка, куда визуально встанет магнит. Если пусто - встанет по центру этого триггера.")]
    public Transform snapPoint; 
    [Tooltip("Время примагничивания к центру")]
    public float snapDuration = 0.25f;
    [Tooltip("Эффект доводки")]
    public Ease snapEase = Ease.OutBack;

    [Header("Настройки вращения")]
    [Tooltip("Если включить, магнит останется под тем же углом, под которым летел, и не будет выравниваться.")]
    public bool keepFlightRotation = false;

    private void OnTriggerEnter(Collider other)
    {
        // Only a Magnet on the collider's own object counts.
        Magnet magnet = other.GetComponent<Magnet>();
        
        if (magnet != null && attachedPress != null)
        {
            magnet.Deactivate();
            magnet.IsBusy = true; // Чтобы система возврата не забрала его у нас в полете

            Transform target = snapPoint != null ? snapPoint : transform;

            // --- ЦЕНТРИРОВАНИЕ ---
            // Плавно притягиваем магнит в точку крепления.
            magnet.transform.DOMove(target.position, snapDuration, false)
                            .SetEase(snapEase);
            
            if (!keepFlightRotation)
            {
                // A random roll about the target's local Z gives each snap a different look.
                float randomZ = Random.Range(0f, 360f);
                Quaternion targetRot = target.rotation * Quaternion.Euler(0, 0, randomZ);
                
                magnet.transform.DORotateQuaternion(targetRot, snapDuration)
                                .SetEase(snapEase);
            }
            // The press may ignore this call if it cannot be jammed or already is, but the magnet
            // has been snapped and deactivated either way.
            attachedPress.JamPiston(magnet);
        }
    }
}
