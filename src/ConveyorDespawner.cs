using UnityEngine;
using System.Collections.Generic;

public class ConveyorDespawner : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("Список тегов объектов, которые НЕ должны уничтожаться")]
    public List<string> tagsToIgnore = new List<string> { "Player", "Magnet" };

    // Сработает, когда ЛЮБОЙ объект войдет в зону удаления
    void OnTriggerEnter(Collider other)
    {
        // 1. ПРОВЕРКА ТЕГА (Если объект в списке - выходим из метода и игнорируем)
        if (IsTagIgnored(other))
        {
            return; 
        }

        // 2. УДАЛЕНИЕ ОБЪЕКТА
        Rigidbody rb = other.GetComponentInParent<Rigidbody>();
        // The parent Rigidbody removes the whole object, so a hit on a child collider does not
        // leave the rest behind.
        if (rb != null)
        {
            Destroy(rb.gameObject);
        }
        else
        {
            Destroy(other.gameObject);
        }
    }

    // Вспомогательный метод для проверки тегов
    private bool IsTagIgnored(Collider other)
    {
        // Поднимаемся по иерархии вверх (чтобы проверить тег как самого объекта, так и его родителя)
        Transform current = other.transform;
        // Walks up to the root. A tagged ancestor protects the object, e.g. a child collider of
        // the player.
        while (current != null)
        {
            // Перебираем ваш список тегов
            foreach (string tag in tagsToIgnore)
            {
                if (current.gameObject.tag == tag)
                {
                    return true; // Тег найден, объект нужно защитить от удаления
                }
            }
            current = current.parent;
        }
        return false; // Запрещенных тегов не найдено, удаляем как обычно
    }
}
