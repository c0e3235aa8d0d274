using UnityEngine;

[RequireComponent(typeof(BoxCollider))] // Для тригера нужен любой коллайдер (BoxCollider, SphereCollider и т.д.)
public class SmartWallTrigger : MonoBehaviour
{
    [Header("Связь с платформой")]
    public RotatingPlatform targetPlatform;

    [Header("Страховка физики")]
    [Tooltip("Если скорость магнита не считалась (он успел остановиться), бьем с этой силой")]
    public float defaultImpactSpeed = 12f; 

    private void Start()
    {
        // Для тригера обязательно включаем галочку Is Trigger
        GetComponent<Collider>().isTrigger = true;
    }

    // ИСПОЛЬЗУЕМ ТРИГГЕР, А НЕ КОЛЛАЙДЕР! Это обходит физику Rigidbody, если скорость потеряна.
    private void OnTriggerEnter(Collider other)
    {
        if (targetPlatform == null) return;

        Magnet magnet = other.GetComponent<Magnet>();
        if (magnet == null) magnet = other.GetComponentInParent<Magnet>();

        // A busy magnet is ignored, so a magnet that is already returning cannot strike the wall
        // twice.
        if (magnet != null && !magnet.IsBusy)
        {
            Rigidbody rb = magnet.GetComponent<Rigidbody>();

            // 1. ПОЛУЧАЕМ РЕАЛЬНУЮ СКОРОСТЬ УДАРА
            float impactSpeed = (rb != null) ? rb.linearVelocity.magnitude : 0f;
            // Speeds under 1 are treated as lost, so the default force is used. A slow but genuine
            // hit also gets full defaultImpactSpeed.
            if (impactSpeed < 1f) impactSpeed = defaultImpactSpeed;

            // 2. ВЫЧИСЛЯЕМ НАПРАВЛЕНИЕ (Белая ниточка/вектор)
            Vector3 radiusDir = other.ClosestPoint(transform.position) - targetPlatform.transform.position;
            
            Vector3 moveDir = Vector3.zero;
            if (magnet.Owner != null && magnet.Owner.PlayerCamera != null)
            {
                // Берем идеальный прицел из камеры
                moveDir = magnet.Owner.PlayerCamera.transform.forward;
            }
            else if (rb != null)
            {
                moveDir = rb.linearVelocity;
            }

            // The turn direction is the sign of (radius × aim) along the platform axis. With no
            // owner camera and no Rigidbody, moveDir is zero and Mathf.Sign(0) gives +1.
            Vector3 crossProduct = Vector3.Cross(radiusDir.normalized, moveDir.normalized);
            Vector3 worldAxis = targetPlatform.transform.TransformDirection(targetPlatform.rotationAxis);
            
            float hitDir = Mathf.Sign(Vector3.Dot(crossProduct, worldAxis));

            // 3. ИДЕАЛЬНЫЙ УДАР: Отправляем в лифт скорость полёта и направление
            if (targetPlatform != null)
            {
                targetPlatform.HitWall(hitDir, impactSpeed);
            }

            // Звук и возврат
            magnet.PlayMetalImpactSound();
            if (magnet.Owner != null)
            {
                magnet.Owner.ForceReturnMagnet(magnet);
            }
        }
    }
}
