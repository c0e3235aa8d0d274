using UnityEngine;
using CMF;

public class ClawBobbing : MonoBehaviour
{
    [Header("Ссылки")]
    [Tooltip("Закинь сюда самого Игрока (PlayerPrefab), чтобы скрипт нашел Walker")]
    public AdvancedWalkerController walker;

    [Header("Раскачка при ходьбе (Bobbing)")]
    public float bobSpeed = 12f;
    [Tooltip("Насколько сильно качает X, Y, Z")]
    public Vector3 bobLimit = new Vector3(0.015f, 0.015f, 0f);

    [Header("Инерция мыши (Sway)")]
    [Tooltip("Насколько сильно клешни отстают при повороте камеры")]
    public float swayMultiplier = 0.02f;
    public float maxSway = 0.06f;

    [Header("Инерция прыжка/падения")]
    [Tooltip("Максимальное смещение клешней вверх/вниз при полете")]
    public float fallSwayAmount = 0.08f;

    [Header("Общая плавность")]
    public float smoothRate = 8f;

    // Внутренние переменные
    private Vector3 startPos;
    /// <summary>
    /// Phase of the walking bob, in radians.
    /// </summary>
    private float timer;

    void Start()
    {
        // 1. Сохраняем твое стартовое положение из префаба
        startPos = transform.localPosition;

        // 2. Если ссылка на игрока не задана, скрипт сам пробует найти Walker в родителях
        if (walker == null)
        {
            walker = GetComponentInParent<AdvancedWalkerController>();
        }
    }

    void Update()
    {
        // Without a walker the claw is left frozen wherever it is.
        if (walker == null) return;

        // 1. Получаем скорость и проверяем землю
        Vector3 velocity = walker.GetVelocity();
        Vector3 horizontalVelocity = new Vector3(velocity.x, 0, velocity.z);
        float speedMagnitude = horizontalVelocity.magnitude;
        bool isGrounded = walker.IsGrounded();

        // 2. Расчет раскачки при ходьбе (X=Cos по горизонтали, Y=Sin вдвое чаще)
        Vector3 bobTarget = Vector3.zero;
        // The 0.1 threshold ignores tiny drift. When standing still or airborne, bobTarget stays
        // zero, so the claw eases back to startPos while the phase decays toward 0.
        if (isGrounded && speedMagnitude > 0.1f)
        {
            // The phase advances in proportion to speed. At full movementSpeed it gains 12 rad/s;
            // at half speed it gains 6 rad/s.
            timer += Time.deltaTime * bobSpeed * (speedMagnitude / walker.movementSpeed);
            bobTarget.x = Mathf.Cos(timer) * bobLimit.x;
            // Vertical runs at twice the horizontal frequency, so the claw traces a figure-eight.
            bobTarget.y = Mathf.Sin(timer * 2f) * bobLimit.y;
        }
        else
        {
            // Возвращаем в ноль, если стоим на месте
            timer = Mathf.Lerp(timer, 0, Time.deltaTime * smoothRate);
        }

        // 3. Расчет инерции мыши (отставание клешни)
        float mouseX = Input.GetAxis("Mouse X") * swayMultiplier;
        float mouseY = Input.GetAxis("Mouse Y") * swayMultiplier;

        // Example: an axis value of 5 × 0.02 = 0.1 is clamped to 0.06.
        mouseX = Mathf.Clamp(mouseX, -maxSway, maxSway);
        mouseY = Mathf.Clamp(mouseY, -maxSway, maxSway);

        // Сдвигаем по X и Y (в локальных координатах)
        Vector3 swayTarget = new Vector3(-mouseX, -mouseY, 0);

        // 4. Расчет инерции прыжка/падения
        Vector3 jumpTarget = Vector3.zero;
        if (!isGrounded)
        {
            // Если летим вверх — клешня уплывает вниз. Если падаем вниз — клешня отстает вверх.
            float fallSway = Mathf.Clamp(-velocity.y * 0.005f, -fallSwayAmount, fallSwayAmount);
            jumpTarget.y = fallSway;
        }

        // 5. Суммируем смещения и плавно применяем к клешням
        Vector3 targetPos = startPos + bobTarget + swayTarget + jumpTarget;

        // Each frame closes a fraction deltaTime × smoothRate of the gap. At 60 fps and a rate of
        // 8, that is about 13%.
        transform.localPosition = Vector3.Lerp(
            transform.localPosition,
            targetPos,
            Time.deltaTime * smoothRate
        );
    }
}
