/*
 * Quick-saves and restores one scene's progress as a JSON file in the persistent data folder.
 * Saving gathers the player, magnets, checkpoint room, bridge, screw platform, collectibles, door,
 * ice and every lever, gate, elevator and vent grate into GameData. Loading does not apply the
 * data in place: it sets a static flag and reloads the active scene, and the new instance's Start
 * waits a frame, then writes the file's values onto the fresh objects. F6 saves and F9 loads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using System.Collections.Generic;
using UnityEngine.VFX;
using System.Reflection; // Нужно для связи с HUDVisuals

[DefaultExecutionOrder(-1000)]
public class SaveManager : MonoBehaviour
{
    public static SaveManager Instance;
    /// <summary>
    /// Static so it survives the scene reload done by LoadGame; it tells the freshly loaded
    /// instance to apply the file even when autoLoadOnStart is off.
    /// </summary>
    private static bool _loadOnStart = false;

    private string SavePath => Path.Combine(Application.persistentDataPath, "quicksave.json");

    [SerializeField] private PhysicsSnapBridge bridge;

    [Header("Дверь и Лед")]
    public ShutterDoor godDoor;
    public IceTarget[] iceChunks = new IceTarget[3];

    [Header("Дебаг / Тестирование")]
    [Tooltip("Сними эту галочку, чтобы временно отключить автозагрузку при старте игры в Эдиторе")]
    public bool autoLoadOnStart = true;

    void Awake()
    {
        // Keeps the first manager as Instance; any later one destroys its own GameObject.
        if (Instance == null) { Instance = this; } else { Destroy(gameObject); }
    }

    IEnumerator Start()
    {
        // Restores either after an explicit LoadGame reload or, when autoloading is enabled,
        // whenever a save file exists. The flag is cleared before waiting, so a later ordinary
        // reload does not reapply the file.
        if (_loadOnStart || (autoLoadOnStart && File.Exists(SavePath)))
        {
            _loadOnStart = false;
            // Waiting one frame lets the other objects in the new scene run their Start before
            // saved state is written over them.
            yield return
            null;
            ApplySaveData();
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F6)) SaveGame();
        if (Input.GetKeyDown(KeyCode.F9)) LoadGame();
    }

    public void SaveGame()
    {
        try
        {
            GameData data = new GameData();

            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                // Position is stored as a three-float array and only the yaw is kept, so pitch and
                // roll are not restored.
                data.playerPosition = new float[] { player.transform.position.x, player.transform.position.y, player.transform.position.z };
                data.playerRotationY = player.transform.eulerAngles.y;

                PlayerMagnetController pmc = player.GetComponent<PlayerMagnetController>();
                if (pmc != null)
                {
                    data.hasLeftMagnet = pmc.HasLeft;
                    data.hasRightMagnet = pmc.HasRight;
                    if (pmc.LeftMagnet != null) data.isLeftCharged = pmc.LeftMagnet.isCharged;
                    if (pmc.RightMagnet != null) data.isRightCharged = pmc.RightMagnet.isCharged;
                }
            }

            // The checkpoint is recorded as the room's GameObject name plus its world position;
            // load filters rooms by the name and uses the position to choose among rooms with the
            // same name.
            PlayerDeathHandler pdh = player != null ? player.GetComponent<PlayerDeathHandler>() : null;
            if (pdh != null && pdh.currentRoom != null)
            {
                data.activeCheckpointName = pdh.currentRoom.gameObject.name;
                data.checkpointPosition = new float[] { pdh.currentRoom.transform.position.x, pdh.currentRoom.transform.position.y, pdh.currentRoom.transform.position.z };
            }

            if (bridge != null) data.isBridgeFallen = bridge.isFallen;

            ScrewPlatform sp = FindObjectOfType<ScrewPlatform>();
            if (sp != null) data.screwPlatformStep = sp.targetStep;

            // Сохранение по оставшимся предметам: всё, чего нет в сцене, считается собранным
            for (int i = 0; i < 10; i++) data.collectedItems[i] = true;
            // Inactive items are searched too, and each item still present sets its slot back to
            // false; an id outside 0–9 is skipped. Example: if only items 2 and 7 remain, slots 2
            // and 7 are saved as false and the other eight as collected.
            foreach (CollectibleItem item in FindObjectsOfType<CollectibleItem>(true))
            {
                if (item.collectibleID >= 0 && item.collectibleID < 10)
                    data.collectedItems[item.collectibleID] = false;
            }

            if (godDoor != null) data.isGodDoorOpen = godDoor.IsOpen;

            // A missing ice reference is saved as 0 health; on load, null slots are skipped, so
            // that value is applied only if the slot is filled by then.
            for (int i = 0; i < 3; i++)
            {
                if (iceChunks[i] != null) data.iceHealths[i] = iceChunks[i].CurrentHealth;
                else data.iceHealths[i] = 0f;
            }

            // Levers, gates and elevators are saved in whatever order the search returns, each
            // keyed by world position rather than by index, because load matches them by position.
            Lever[] allLevers = FindObjectsOfType<Lever>(true);
            data.levers = new LeverSaveData[allLevers.Length];
            for (int i = 0; i < allLevers.Length; i++)
            {
                data.levers[i] = new LeverSaveData();
                data.levers[i].position = new float[] { allLevers[i].transform.position.x, allLevers[i].transform.position.y, allLevers[i].transform.position.z };
                data.levers[i].isOn = allLevers[i].isOn;
            }

            MechanicalGate[] allGates = FindObjectsOfType<MechanicalGate>(true);
            data.gates = new GateSaveData[allGates.Length];
            for (int i = 0; i < allGates.Length; i++)
            {
                data.gates[i] = new GateSaveData();
                data.gates[i].position = new float[] { allGates[i].transform.position.x, allGates[i].transform.position.y, allGates[i].transform.position.z };
                data.gates[i].isOpen = allGates[i].isOpen;
            }

            IndustrialElevator[] allElevators = FindObjectsOfType<IndustrialElevator>(true);
            data.elevators = new ElevatorSaveData[allElevators.Length];
            for (int i = 0; i < allElevators.Length; i++)
            {
                data.elevators[i] = new ElevatorSaveData();
                data.elevators[i].position = new float[] { allElevators[i].transform.position.x, allElevators[i].transform.position.y, allElevators[i].transform.position.z };
                data.elevators[i].isUp = allElevators[i].IsUp;
            }

            VentGrate[] allVents = FindObjectsOfType<VentGrate>(true);
            data.ventGrates = new VentGrateSaveData[allVents.Length];
            for (int i = 0; i < allVents.Length; i++)
            {
                data.ventGrates[i] = new VentGrateSaveData();
                // Vent grates are keyed by their stored start position instead of their current
                // transform, so the key does not depend on where the grate is now.
                data.ventGrates[i].startPosition = new float[] { allVents[i].startPosition.x, allVents[i].startPosition.y, allVents[i].startPosition.z };
                data.ventGrates[i].isKnockedOff = allVents[i].isTriggered;
            }

            // Pretty-printed JSON overwrites any previous quick save; an exception while gathering
            // or writing is only logged.
            string json = JsonUtility.ToJson(data, true);
            File.WriteAllText(SavePath, json);
            Debug.Log("<color=green>ИГРА СОХРАНЕНА!</color>");
        }
        catch (System.Exception e)
        {
            Debug.LogError("ОШИБКА СОХРАНЕНИЯ: " + e.Message + "\n" + e.StackTrace);
        }
    }

    public void LoadGame()
    {
        // Without a file nothing happens; otherwise the scene reloads and the actual restore runs
        // from the new instance's Start.
        if (!File.Exists(SavePath)) return;
        _loadOnStart = true;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public bool HasSave() => File.Exists(SavePath);

    [ContextMenu("Wipe Save File")]
    public void WipeSaveFile()
    {
        if (File.Exists(SavePath))
        {
            File.Delete(SavePath);
            Debug.Log("<color=red>[SAVE] Файл quicksave.json полностью удален!</color>");
        }
        else
        {
            Debug.Log("[SAVE] Файла сохранения и так нет.");
        }
    }

    private void ApplySaveData()
    {
        try
        {
            string json = File.ReadAllText(SavePath);
            GameData data = JsonUtility.FromJson<GameData>(json);

            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                Rigidbody rb = player.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    // The body is made kinematic while both the transform and the Rigidbody pose
                    // are set and velocity is cleared, so the player starts at rest at the saved
                    // spot. If the player has no Rigidbody, its position is not restored at all.
                    rb.isKinematic = true;
                    player.transform.position =
                    new Vector3(data.playerPosition[0], data.playerPosition[1], data.playerPosition[2]);
                    player.transform.rotation = Quaternion.Euler(0, data.playerRotationY, 0);
                    rb.position = player.transform.position;
                    rb.rotation = player.transform.rotation;
                    rb.linearVelocity = Vector3.zero;
                    rb.isKinematic = false;
                }

                PlayerMagnetController pmc = player.GetComponent<PlayerMagnetController>();
                if (pmc != null)
                {
                    // Magnets are only ever unlocked here, never removed, and charge is applied
                    // afterward so it lands on the newly unlocked magnets.
                    if (data.hasLeftMagnet) pmc.UnlockSpecificMagnet(true);
                    if (data.hasRightMagnet) pmc.UnlockSpecificMagnet(false);

                    if (pmc.LeftMagnet != null) pmc.LeftMagnet.isCharged = data.isLeftCharged;
                    if (pmc.RightMagnet != null) pmc.RightMagnet.isCharged = data.isRightCharged;
                }
            }

            // World pickups for magnets the save already owns are destroyed so they cannot be
            // collected again.
            foreach (MagnetStaticPickup pickup in FindObjectsOfType<MagnetStaticPickup>())
            {
                if (pickup.IsLeftMagnet && data.hasLeftMagnet) Destroy(pickup.gameObject);
                if (!pickup.IsLeftMagnet && data.hasRightMagnet) Destroy(pickup.gameObject);
            }

            // An empty name means no checkpoint was saved. Rooms sharing the saved name are
            // compared by distance to the saved room position, and the nearest one wins; if no
            // name matches, the checkpoint is left as the scene set it.
            if (!string.IsNullOrEmpty(data.activeCheckpointName))
            {
                RoomController[] allRooms = FindObjectsOfType<RoomController>(true);
                RoomController restoredRoom = null;
                float closestDist = float.MaxValue;
                Vector3 targetPos = new Vector3(data.checkpointPosition[0], data.checkpointPosition[1], data.checkpointPosition[2]);

                foreach (var r in allRooms)
                {
                    if (r.gameObject.name == data.activeCheckpointName)
                    {
                        float dist = Vector3.Distance(r.transform.position, targetPos);
                        if (dist < closestDist)
                        {
                            closestDist = dist;
                            restoredRoom = r;
                        }
                    }
                }

                if (restoredRoom != null)
                {
                    RoomController.GlobalActiveCheckpoint = restoredRoom;
                    restoredRoom.SaveRoomState();
                    if (player != null)
                    {
                        PlayerDeathHandler pdh = player.GetComponent<PlayerDeathHandler>();
                        if (pdh != null) pdh.SetCurrentRoom(restoredRoom);
                    }
                }
            }

            // Only a true flag acts: a bridge saved upright keeps the scene's default state, and
            // the door below works the same way.
            if (bridge != null && data.isBridgeFallen) bridge.ForceDown();

            ScrewPlatform sp = FindObjectOfType<ScrewPlatform>();
            // Only the target step is set; the platform then eases toward it in its own
            // FixedUpdate rather than jumping there.
            if (sp != null) sp.targetStep = data.screwPlatformStep;

            // 🔥 ИДЕАЛЬНАЯ ЗАГРУЗКА: Сначала уничтожаем собранные, и лишь потом добавляем в UI
            CollectibleItem[] allCollectibles = FindObjectsOfType<CollectibleItem>(true);
            // The HUD type is found by name through reflection. If the type or its
            // UnlockCollectible method is absent, collected items are still destroyed and only the
            // UI step is skipped.
            System.Type hudType = System.Type.GetType("HUDVisuals");
            MonoBehaviour hudComponent = hudType != null ?
            FindObjectOfType(hudType) as MonoBehaviour : null;

            foreach (var collectible in allCollectibles)
            {
                if (collectible.collectibleID >= 0 && collectible.collectibleID < 10 && data.collectedItems[collectible.collectibleID])
                {
                    Destroy(collectible.gameObject);
                }
            }

            if (hudComponent != null)
            {
                for (int i = 0; i < 10; i++)
                {
                    if (data.collectedItems[i])
                    {
                        hudType.GetMethod("UnlockCollectible")?.
                        Invoke(hudComponent, new object[] { i });
                    }
                }
            }

            if (godDoor != null && data.isGodDoorOpen) godDoor.ForceOpen();

            for (int i = 0; i < 3; i++)
            {
                if (iceChunks[i] != null) iceChunks[i].ForceLoadState(data.iceHealths[i]);
            }

            // 🔥 НАДЕЖНЫЙ ПОИСК ВЕЩЕЙ В СЦЕНЕ ПРИ ЗАГРУЗКЕ
            if (data.levers != null)
            {
                // Each saved lever is matched to the nearest lever in the reloaded scene and
                // applied only when that lever lies within 0.5 units; otherwise the entry is
                // skipped. Example: a saved lever at (10,0,0) with scene levers at (10.2,0,0) and
                // (11,0,0) picks the first, at distance 0.2. Gates and elevators below use the
                // same rule.
                Lever[] allLevers = FindObjectsOfType<Lever>(true);
                foreach (LeverSaveData l in data.levers)
                {
                    Vector3 savedPos = new Vector3(l.position[0], l.position[1], l.position[2]);
                    Lever target = null;
                    float minDist = float.MaxValue;

                    foreach (var actual in allLevers)
                    {
                        float dist = Vector3.Distance(actual.transform.position, savedPos);
                        if (dist < minDist)
                        {
                            minDist = dist;
                            target = actual;
                        }
                    }

                    if (target != null && minDist < 0.5f)
                    {
                        target.SetStateQuietly(l.isOn);
                    }
                }
            }

            if (data.gates != null)
            {
                MechanicalGate[] allGates = FindObjectsOfType<MechanicalGate>(true);
                foreach (GateSaveData g in data.gates)
                {
                    Vector3 savedPos = new Vector3(g.position[0], g.position[1], g.position[2]);
                    MechanicalGate target = null;
                    float minDist = float.MaxValue;

                    foreach (var actual in allGates)
                    {
                        float dist = Vector3.Distance(actual.transform.position, savedPos);
                        if (dist < minDist)
                        {
                            minDist = dist;
                            target = actual;
                        }
                    }

                    if (target != null && minDist < 0.5f)
                    {
                        target.SetStateQuietly(g.isOpen);
                    }
                }
            }

            if (data.elevators != null)
            {
                IndustrialElevator[] allElevators = FindObjectsOfType<IndustrialElevator>(true);
                foreach (ElevatorSaveData e in data.elevators)
                {
                    Vector3 savedPos = new Vector3(e.position[0], e.position[1], e.position[2]);
                    IndustrialElevator target = null;
                    float minDist = float.MaxValue;

                    foreach (var actual in allElevators)
                    {
                        float dist = Vector3.Distance(actual.transform.position, savedPos);
                        if (dist < minDist)
                        {
                            minDist = dist;
                            target = actual;
                        }
                    }

                    if (target != null && minDist < 0.5f)
                    {
                        target.ForceState(e.isUp);
                    }
                }
            }

            if (data.ventGrates != null)
            {
                VentGrate[] allVents = FindObjectsOfType<VentGrate>(true);
                foreach (VentGrateSaveData v in data.ventGrates)
                {
                    Vector3 savedPos = new Vector3(v.startPosition[0], v.startPosition[1], v.startPosition[2]);
                    VentGrate target = null;
                    float minDist = float.MaxValue;

                    foreach (var actual in allVents)
                    {
                        float dist = Vector3.Distance(actual.startPosition, savedPos);
                        if (dist < minDist)
                        {
                            minDist = dist;
                            target = actual;
                        }
                    }

                    // A grate is only ever removed on load: a matched grate saved as knocked off
                    // is destroyed, and one saved intact is left untouched.
                    if (target != null && minDist <
                    0.5f && v.isKnockedOff)
                    {
                        Destroy(target.gameObject);
                    }
                }
            }

            // Transforms were assigned directly, so syncing pushes them into the physics scene
            // before the next simulation step.
            Physics.SyncTransforms();

            Debug.Log("<color=cyan>ИГРА УСПЕШНО ЗАГРУЖЕНА!</color>");
        }
        catch (System.Exception e)
        {
            Debug.LogError("ОШИБКА ЗАГРУЗКИ: " + e.Message + "\n" + e.StackTrace);
        }
    }
}
