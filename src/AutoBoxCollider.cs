using UnityEngine;

[ExecuteAlways] // Этот атрибут заставляет скрипт работать даже в редакторе (вне игры)
public class AutoBoxCollider : MonoBehaviour
{
    [Tooltip("Минимальная высота. Если у бокса нет высоты, магнит его не схватит.")]
    public float minYSize = 1f;

    /// <summary>
    /// Runs on every editor update and overwrites any manual edits to the box size or center. Mesh
    /// bounds and BoxCollider both use local space, so they match directly.
    /// </summary>
    void Update()
    {
        // Если игра запущена, наши скрипты на объекте не должны курочить параметры,
        // так как физический движок Unity начинает активно перемещать объекты
        if (Application.isPlaying) return;

        MeshFilter meshFilter = GetComponent<MeshFilter>();
        BoxCollider boxCol = GetComponent<BoxCollider>();

        if (meshFilter && boxCol)
        {
            Mesh mesh = meshFilter.sharedMesh;
            if (mesh == null) return;

            Vector3 meshSize = mesh.bounds.size;
            Vector3 meshCenter = mesh.bounds.center;

            // Проверяем высоту (чтобы магнит захватывал объект)
            if (meshSize.y < minYSize)
            {
                meshSize.y = minYSize;
            }

            boxCol.size = meshSize;
            boxCol.center = meshCenter;
        }
    }
}
