using UnityEngine;
using CMF; // Нужно для доступа к AdvancedWalkerController

/// <summary>
/// Универсальный телепорт для тестов и проверки уровней.
/// Позволяет мгновенно вызвать игрока на любую настроенную точку спавна.
/// Вешается на любой GameObject на сцене (например, GameManager).
/// </summary>
public class DebugTeleporter : MonoBehaviour
{
    /// <summary>
    /// The player is looked up once at Start; one tagged "Player" that appears later is never
    /// picked up, and Update then does nothing.
    /// </summary>
    [Header("Кого телепортируем")]
    public Transform player;

    [Header("Точки телепортации (Всего доступно 30)")]
    [Tooltip("Обычный Numpad: Точки 0-9\nShift + Numpad: Точки 10-19\nCtrl + Numpad: Точки 20-29")]
    public Transform[] teleportPoints;

    private CMF.AdvancedWalkerController walkerController;
    private Rigidbody playerRigidbody;

    void Start()
    {
        // Если игрок не назначен в инспекторе вручную, пробуем найти его по тегу автоматически
        if (player == null)
        {
            GameObject p = GameObject.FindGameObjectWithTag("Player");
            if (p != null)
            {
                player = p.transform;
            }
        }

        if (player != null)
        {
            // Both components are optional; if one is missing, its part of the teleport is
            // skipped.
            walkerController = player.GetComponent<CMF.AdvancedWalkerController>();
            playerRigidbody = player.GetComponent<Rigidbody>();
        }
    }

    void Update()
    {
        if (player == null) return;

        bool altHeld = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        bool ctrlHeld = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        
        // Смещение индекса в зависимости от удержанных модификаторов
        int offset = 0;
        // Alt wins over Ctrl when both are held, so Alt+Ctrl+Keypad3 goes to index 12, not 22.
        if (altHeld) offset = 10;
        else if (ctrlHeld) offset = 20;

        // Numpad 1-9, затем 0
        if (Input.GetKeyDown(KeyCode.Keypad1)) TeleportPlayer(0 + offset);
        if (Input.GetKeyDown(KeyCode.Keypad2)) TeleportPlayer(1 + offset);
        if (Input.GetKeyDown(KeyCode.Keypad3)) TeleportPlayer(2 + offset);
        if (Input.GetKeyDown(KeyCode.Keypad4)) TeleportPlayer(3 + offset);
        if (Input.GetKeyDown(KeyCode.Keypad5)) TeleportPlayer(4 + offset);
        if (Input.GetKeyDown(KeyCode.Keypad6)) TeleportPlayer(5 + offset);
        if (Input.GetKeyDown(KeyCode.Keypad7)) TeleportPlayer(6 + offset);
        if (Input.GetKeyDown(KeyCode.Keypad8)) TeleportPlayer(7 + offset);
        if (Input.GetKeyDown(KeyCode.Keypad9)) TeleportPlayer(8 + offset);
        // Keypad0 maps to the last slot of each group: Keypad0 alone is index 9, Ctrl+Keypad0 is
        // 29.
        if (Input.GetKeyDown(KeyCode.Keypad0)) TeleportPlayer(9 + offset);
    }

    private void TeleportPlayer(int index)
    {
        // The index is always 0..29 here, so only the upper bound and empty slots need checking.
        if (index >= teleportPoints.Length || teleportPoints[index] == null)
        {
            Debug.LogWarning($"[Debug] Точка телепортации {index} не назначена (массив слишком мал или слот пустой)!");
            return;
        }

        Vector3 targetPos = teleportPoints[index].position;

        // Через Rigidbody: позиция ставится физически детерминированно,
        // без гонки с FixedUpdate контроллера.
        if (playerRigidbody != null)
        {
            playerRigidbody.position = targetPos;
            // Zeroing velocity keeps a fall or jump from carrying on after arrival.
            playerRigidbody.linearVelocity = Vector3.zero;
        }
        else
        {
            player.position = targetPos;
        }

        // Сбрасываем внутреннее состояние контроллера
        if (walkerController != null)
        {
            walkerController.SetMomentum(Vector3.zero);
            walkerController.ResetFallHeight();
        }

        Debug.Log($"[Debug] Телепортирован на точку {index}: {teleportPoints[index].name}");
    }
}
