/*
 * Each frame, the HUD instruments are driven from PlayerVitals and PlayerMagnetController. The
 * temperature and health needles turn from the rotation they had at Start, each magnet lamp shows
 * the held magnet's pole colour or goes dark, and a warning lamp pulses while the player is hurt.
 * Collectible buttons start dark in Start and light up only through UnlockCollectible. Start has
 * to run first so the needles' base rotations and the emission keywords are in place.
 */
using UnityEngine;

public class HUDVisuals : MonoBehaviour
{
    [Header("Ссылки на системы")]
    public PlayerVitals playerVitals;
    public PlayerMagnetController magnetController;

    [Header("Гейдж: Температура")]
    public Transform tempNeedle;
    /// <summary>
    /// The temperature range maps linearly onto the angle range. With the defaults, 35 degrees
    /// gives t = 0.5 and a needle angle of 0. InverseLerp clamps, so readings outside -50..120 stay
    /// at the end angles.
    /// </summary>
    public float tempMinVal = -50f;
    public float tempMaxVal = 120f;
    public float tempMinAngle = -90f;
    public float tempMaxAngle = 90f;

    /// <summary>
    /// When set, the angle is negated before it becomes a rotation, which makes the needle sweep
    /// the other way.
    /// </summary>
    public bool invertTempRotation = false;

    public enum RotationAxis { X, Y, Z}

    public RotationAxis tempRotationAxis = RotationAxis.Z;

    [Header("Гейдж: Здоровье")]
    public Transform healthNeedle;
    public float healthMinAngle = -90f;
    public float healthMaxAngle = 90f;

    public bool invertHealthRotation = false;

    public RotationAxis healthRotationAxis = RotationAxis.Z;

    /// <summary>
    /// UpdateSingleIndicator uses the pole colours and TurnOffIndicator uses offColor. HDR allows
    /// values above 1, which gives brighter emission.
    /// </summary>
    [ColorUsage(true, true)] public Color northColor = Color.blue;
    [ColorUsage(true, true)] public Color southColor = Color.red;
    [ColorUsage(true, true)] public Color offColor = Color.black;

    [Header("Лампочки Магнитов")]
    public Renderer leftMagnetIcon;
    public Renderer rightMagnetIcon;
    public Light leftMagnetLight;
    public Light rightMagnetLight;

    [Header("Лампочки Warning")]
    public Renderer warningIcon;
    public Light warningLight;
    /// <summary>
    /// UpdateWarningLight scales this by the pulse value, which runs from 0 to 1.
    /// </summary>
    [ColorUsage(true, true)] public Color warningColor = new Color(1f, 0.5f, 0f) * 3f;    // HDR оранжевый
    public float warningBlinkSpeed = 5f;

    [Header("Лампочки Секретов (Коллектоблс)")]
    public Renderer[] collectibleIcons = new Renderer[10];
    public Light[] collectibleLights = new Light[10];

    [Header("Секреты (Светящиеся кнопки)")]
    public Renderer[] collectibleButtons = new Renderer[10];

    [ColorUsage(true, true)] public Color collectedColor = Color.yellow * 2.5f; // HDR Желтый

    public Color uncollectedColor = Color.black;

    // Храним базовые углы объектов, чтобы вращать их ОТ текущей позиции
    private Quaternion initialTempRot;
    private Quaternion initialHealthRot;

    void Start()
    {
        // Enabling the emission keyword lets the _EmissionColor values written later show on these
        // materials.
        if (leftMagnetIcon) leftMagnetIcon.material.EnableKeyword("_EMISSION");
        if (rightMagnetIcon) rightMagnetIcon.material.EnableKeyword("_EMISSION");

        // Включаем эмиссию для Warning Icon
        if (warningIcon) warningIcon.material.EnableKeyword("_EMISSION");

        // Сохраняем начальные положения стрелок в модели
        if (tempNeedle != null) initialTempRot = tempNeedle.localRotation;
        if (healthNeedle != null) initialHealthRot = healthNeedle.localRotation;

        // Every assigned button starts with uncollectedColor and keeps it until UnlockCollectible
        // lights it.
        for (int i = 0; i < collectibleButtons.Length; i++)
        {
            if (collectibleButtons[i] != null)
            {
                collectibleButtons[i].material.EnableKeyword("_EMISSION");
                collectibleButtons[i].material.SetColor("_EmissionColor", uncollectedColor);
            }
        }
    }

    void Update()
    {
        UpdateNeedles();
        UpdateMagnetLights();
        UpdateWarningLight();
    }

    void UpdateNeedles()
    {
        if (playerVitals == null) return;

        // 1. Температура
        if (tempNeedle != null)
        {
            float t = Mathf.InverseLerp(tempMinVal, tempMaxVal, playerVitals.currentTemp);
            float currentAngle = Mathf.Lerp(tempMinAngle, tempMaxAngle, t);

            Quaternion axisRot = GetRotationOffset(currentAngle, tempRotationAxis, invertTempRotation);

            // УМНОЖАЕМ на стартовый угол объекта
            Quaternion targetRot = initialTempRot * axisRot;
            // Slerp at deltaTime × 5 moves only part of the way each frame, so the needle eases
            // toward the reading.
            tempNeedle.localRotation = Quaternion.Slerp(tempNeedle.localRotation, targetRot, Time.deltaTime * 5f);
        }

        // 2. Здоровье
        if (healthNeedle != null)
        {
            // This ratio is not clamped here, but Mathf.Lerp clamps it. With 75 of 100 health, t =
            // 0.75 and the angle is -90 + 0.75 × 180 = 45.
            float t = playerVitals.currentHealth / playerVitals.maxHealth;
            float currentAngle = Mathf.Lerp(healthMinAngle, healthMaxAngle, t);

            Quaternion axisRot = GetRotationOffset(currentAngle, healthRotationAxis, invertHealthRotation);

            // Multiplying on the right turns the needle about its own local axis, starting from
            // its modelled rest pose.
            Quaternion targetRot = initialHealthRot * axisRot;
            healthNeedle.localRotation = Quaternion.Slerp(healthNeedle.localRotation, targetRot, Time.deltaTime * 5f);
        }
    }

    void UpdateMagnetLights()
    {
        // Если контроллера магнитов нет - ничего не делаем

        if (magnetController == null) return;



        // The lamp is lit only while that hand holds a magnet and the reference is set. Otherwise
        // it is switched off, so letting go darkens it on the next frame.
        if (magnetController.HasLeft && magnetController.LeftMagnet != null)

            UpdateSingleIndicator(leftMagnetIcon, leftMagnetLight, magnetController.LeftMagnet.MagneticPole);

        else

            TurnOffIndicator(leftMagnetIcon, leftMagnetLight);



        if (magnetController.HasRight && magnetController.RightMagnet != null)

            UpdateSingleIndicator(rightMagnetIcon, rightMagnetLight, magnetController.RightMagnet.MagneticPole);

        else

            TurnOffIndicator(rightMagnetIcon, rightMagnetLight);

    }



    void UpdateSingleIndicator(Renderer icon, Light light, Magnet.Pole pole)

    {
        // Any pole other than North shows southColor.
        Color c = (pole == Magnet.Pole.North) ? northColor : southColor;

        if (icon != null) icon.material.SetColor("_EmissionColor", c);

        if (light != null)

        {

            light.color = c;

            // A held magnet always gets intensity 2, and TurnOffIndicator resets it to 0.
            light.intensity = 2f;

        }

    }

    Quaternion GetRotationOffset(float angle, RotationAxis axis, bool invert)
    {
        float finalAngle = invert ? -angle : angle;

        switch (axis)
        {
            case RotationAxis.X: return Quaternion.AngleAxis(finalAngle, Vector3.right);
            case RotationAxis.Y: return Quaternion.AngleAxis(finalAngle, Vector3.up);
            case RotationAxis.Z: return Quaternion.AngleAxis(finalAngle, Vector3.forward);
            // This is reached only for values outside the three enum members, and it leaves the
            // needle at its base rotation.
            default: return Quaternion.identity;

        }

    }

    void TurnOffIndicator(Renderer icon, Light light)

    {

        if (icon != null) icon.material.SetColor("_EmissionColor", offColor);

        if (light != null) light.intensity = 0f;

    }



    private void UpdateWarningLight()

    {

        if (playerVitals == null) return;



        // Проверяем, травмирован ли игрок (температура или здоровье)

        bool isInjured = playerVitals.currentTemp < playerVitals.minSafeTemp ||

                playerVitals.currentTemp > playerVitals.maxSafeTemp ||

                playerVitals.currentHealth < playerVitals.maxHealth;



        // Any health below the maximum, or any temperature outside the safe band, keeps the lamp
        // pulsing.
        if (isInjured)
        {
            // Мигание с синусом: от 0 до 1
            float blink = (Mathf.Sin(Time.time * warningBlinkSpeed) + 1f) / 2f;

            // The sine shifted by 1 and halved gives a value from 0 to 1. At speed 5 one pulse
            // lasts about 2π/5 ≈ 1.26 s, and the light peaks at intensity 2.
            if (warningIcon != null)

                warningIcon.material.SetColor("_EmissionColor", warningColor * blink);

            if (warningLight != null)

                warningLight.intensity = blink * 2f;
        }

        else
        {
            // Выключаем предупреждающую лампочку

            if (warningIcon != null)

                warningIcon.material.SetColor("_EmissionColor", Color.black);

            // When the player is not hurt, the emission goes black and the light goes off.
            if (warningLight != null)

                warningLight.intensity = 0f;
        }
    }

    // Метод для вызова скриптом загадок/секретов
    public void UnlockCollectible(int index)
    {
        // Indexes out of range and empty slots are ignored. Calling again with the same index just
        // sets the same colour.
        if (index >= 0 && index < collectibleButtons.Length && collectibleButtons[index] != null)
        {
            collectibleButtons[index].material.SetColor("_EmissionColor", collectedColor);
        }
    }
}
