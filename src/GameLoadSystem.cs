/*
 * Serializable data classes that hold one save snapshot: player and camera pose, the checkpoint,
 * the bridge, collected items, magnet flags, ice health and per-object states for vent grates,
 * levers, gates and elevators. Each Vector3-like value is stored as a three-float array.
 */
using UnityEngine;

[System.Serializable]
public class GameData
{
    public float[] playerPosition = new float[3];
    public float playerRotationY;
    public float cameraPitch;
    public float cameraYaw; // Сохраняем горизонт

    public string activeCheckpointName = "";

    public float[] checkpointPosition = new float[3];
    public float[] bridgePosition = new float[3];
    public float[] bridgeRotation = new float[3];

    /// <summary>
    /// Ten slots, one flag per item index.
    /// </summary>
    public bool[] collectedItems = new bool[10];

    public bool hasLeftMagnet;
    public bool hasRightMagnet;
    public bool isLeftCharged;
    public bool isRightCharged;
    public bool isBridgeFallen;

    /// <summary>
    /// Three entries that all start at 100, so a new snapshot begins with every ice piece at full
    /// health.
    /// </summary>
    public float[] iceHealths = new float[3] { 100f, 100f, 100f };

    public int screwPlatformStep;
    public VentGrateSaveData[] ventGrates;

    public bool isGodDoorOpen;
    public LeverSaveData[] levers;
    public GateSaveData[] gates;
    public ElevatorSaveData[] elevators;
}

[System.Serializable]
public class LeverSaveData
{
    public bool isOn;
    public float[] position = new float[3];
}

[System.Serializable]
public class GateSaveData
{
    public bool isOpen;
    public float[] position = new float[3];
}

[System.Serializable]
public class ElevatorSaveData
{
    public bool isUp;
    public float[] position = new float[3];
}

[System.Serializable]
public class VentGrateSaveData
{
    public bool isKnockedOff;
    public float[] startPosition = new float[3];
}
