using UnityEngine;

// [ExecuteAlways] — это магия Unity. 
// Она позволяет скрипту выполняться ВНЕ игры, прямо в окне твоего Редактора (в Scene View).
[ExecuteAlways] 
public class ColliderGizmo : MonoBehaviour
{
    public Color color = new Color(0f, 1f, 0f, 0.3f);

    /// <summary>
    /// Draws only for a BoxCollider on this same object; colliders on children are ignored.
    /// </summary>
    void OnDrawGizmos()
    {
        // 1. Устанавливаем цвет
        Gizmos.color = color;

        // 2. Ищем, есть ли на этом объекте BoxCollider
        BoxCollider box = GetComponent<BoxCollider>();

        // With the object matrix, center and size stay in collider-local units, which is how
        // BoxCollider defines them.
        if (box != null)
        {
            // 3. Сохраняем старую матрицу (чтобы не сломать другие Gizmos)
            Matrix4x4 oldMatrix = Gizmos.matrix;

            // 4. Применяем матрицу трансформации объекта. 
            // Это заставит Unity вращать, двигать и скейлить каркас так же, как и сам объект!
            Gizmos.matrix = transform.localToWorldMatrix;
            
            // 5. Рисуем каркас
            Gizmos.DrawWireCube(box.center, box.size);

            // 6. Возвращаем старую матрицу
            Gizmos.matrix = oldMatrix;
        }
    }
}
