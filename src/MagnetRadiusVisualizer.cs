/*
 * Draws a wireframe gizmo sphere in the editor to show a radius, either all the time or only while
 * the object is selected.
 */
using UnityEngine;

public class MagnetRadiusVisualizer : MonoBehaviour
{
    [Header("Настройки Визуализации")]
    [Tooltip("Радиус магнитного поля")]
    public float radius = 5f;

    [Tooltip("Смещение от центра объекта (например, вынести сферу чуть вперед)")]
    public Vector3 centerOffset = Vector3.zero;

    [Tooltip("Цвет сферы-подсказки")]
    public Color gizmoColor = new Color(0, 1, 1, 0.3f); // Полупрозрачный циан

    [Tooltip("Рисовать сферу всегда? (Если убрать галочку - будет рисовать только при клике на объект)")]
    public bool alwaysDraw = true;

    /// <summary>
    /// alwaysDraw chooses exactly one of the two gizmo callbacks, so the sphere is never drawn
    /// twice.
    /// </summary>
    void OnDrawGizmos()
    {
        if (alwaysDraw)
            DrawRadiusSphere();
    }

    void OnDrawGizmosSelected()
    {
        if (!alwaysDraw)
            DrawRadiusSphere();
    }

    /// <summary>
    /// TransformDirection rotates the offset with the object but ignores its scale, and radius is
    /// not scaled either.
    /// </summary>
    private void DrawRadiusSphere()
    {
        // Устанавливаем цвет для кисти Гизмос
        Gizmos.color = gizmoColor;

        // Рисуем каркасную сферу вокруг объекта
        Gizmos.DrawWireSphere(transform.position + transform.TransformDirection(centerOffset), radius);
    }
}
