/*
 * Handles player death and respawn. Die freezes movement, then either hands TeleportNow to the
 * death sequence as a callback or calls it at once. TeleportNow resets the magnets, vitals and
 * current room. It then moves the player to the room's spawn point, or to the pose recorded in
 * Start, and resets fall height and camera angles. isDead blocks further deaths from the key,
 * abyss triggers or PlayerVitals until respawn completes.
 */
using UnityEngine;
using CMF; // Нужно для доступа к AdvancedWalkerController и CameraController

public class PlayerDeathHandler : MonoBehaviour
{
    [Header("Настройки")]
    [Tooltip("Кнопка для ручного респавна на чекпойнте")]
    public KeyCode suicideKey = KeyCode.R;

    [Header("Ссылки")]
    public WakeUpCinema cinemaScript; 
    public AdvancedWalkerController walker;
    public RoomController currentRoom;

    private bool isDead = false;
    /// <summary>
    /// Used when no room or room spawn point is set.
    /// </summary>
    private Vector3 initialSpawnPosition;
    private Quaternion initialSpawnRotation;

    void Start()
    {
        if (cinemaScript == null) cinemaScript = GetComponent<WakeUpCinema>();
        if (walker == null) walker = GetComponent<AdvancedWalkerController>();

        initialSpawnPosition = transform.position;
        initialSpawnRotation = transform.rotation;
    }

    void Update()
    {
        if (Input.GetKeyDown(suicideKey) && !isDead)
        {
            Die($"Нажата кнопка ручного респавна ({suicideKey})");
        }
    }

    public void SetCurrentRoom(RoomController room)
    {
        currentRoom = room;
    }

    public void Die(string reason = "Вызвано из другого скрипта (без указания причины)")
    {
        // Stops abyss triggers or further calls during a death from restarting the sequence.
        if (isDead) return;
        
        // ВЫВОД В КОНСОЛЬ
        Debug.LogWarning("[DEATH DEBUG] Игрок умирает! Причина: " + reason);
        
        if (currentRoom == null)
        {
            Debug.Log("[DEATH DEBUG] Чекпойнт не найден. Игрок будет возрожден на стартовой точке.");
        }

        isDead = true;

        if (walker != null)
        {
            walker.SetMomentum(Vector3.zero);
            walker.enabled = false;
        }

        // Clears leftover motion so the body does not slide while the sequence plays.
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        // Если сериал смерти есть — запускаем его. Он сам вызовет TeleportNow в нужный момент.
        // Если нет — телепортируемся сразу.
        if (cinemaScript != null)
        {
            cinemaScript.PlayDeath(TeleportNow); // Передаем метод TeleportNow как Callback
        }
        else
        {
            TeleportNow();
        }
    }

    // Этот метод выполняется, когда слайды смерти скрыты за черным экраном
    private void TeleportNow()
    {
        PlayerMagnetController magnetController = GetComponent<PlayerMagnetController>();
        
        if (magnetController != null)
        {
            // 1. Магниты отцепляются
            magnetController.ResetMagnetsToHands();

            // 2. На лету прячем клешни под черным экраном
            // (Не обязательно, если экран закрывает весь обзор, но это правильная структура)
            magnetController.HideClawsForRespawn(); 
        }
        
        PlayerVitals vitals = GetComponent<PlayerVitals>();
        if (vitals != null)
        {
            vitals.ResetVitals();
        }

        CharacterController cc = GetComponent<CharacterController>();
        // An enabled CharacterController can override a direct position change, so it is turned
        // off before teleporting.
        if (cc != null) cc.enabled = false;

        float spawnYRotation;
        if (currentRoom != null && currentRoom.spawnPoint != null)
        {
            transform.position = currentRoom.spawnPoint.position;
            spawnYRotation = currentRoom.spawnPoint.eulerAngles.y;
            currentRoom.ResetRoom(); 
        }
        else
        {
            transform.position = initialSpawnPosition;
            spawnYRotation = initialSpawnRotation.eulerAngles.y;
        }

        // Only yaw is kept, so a tilted spawn point cannot roll or pitch the player.
        transform.rotation = Quaternion.Euler(0f, spawnYRotation, 0f);
        // Pushes the new transform into physics immediately, so colliders and queries this frame
        // see the spawn position.
        Physics.SyncTransforms();

        if (walker != null)
        {
            walker.ResetFallHeight();
        }

        CameraController camController = GetComponentInChildren<CameraController>();
        if (camController != null)
        {
            camController.SetRotationAngles(0f, 0f);
        }

        if (cinemaScript != null)
        {
            cinemaScript.PlayRespawn(() => 
            {
                // With a cinema script, isDead stays true until the respawn sequence calls back,
                // so the key and Die are ignored until then.
                isDead = false;

                // ПОСЛЕ ТОГО как сериал пробуждения закончится и слайды скроются ——
                // МОМЕНТАЛЬНО выдвигаем клешни в руки (без лагов и эффектов)
                if (magnetController != null)
                {
                    magnetController.EquipClaws();
                }
            });
        }
        else
        {
            if (cc != null) cc.enabled = true;
            if (walker != null)
            {
                walker.SetMomentum(Vector3.zero);
                walker.enabled = true;
            }
            isDead = false;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Any trigger tagged Abyss kills the player. Its name goes into the logged reason.
        if (other.CompareTag("Abyss"))
        {
            Die("Касание объекта с тегом Abyss. Имя объекта: " + other.gameObject.name);
        }
    }
}
