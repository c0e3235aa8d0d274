using UnityEngine;

// Этот скрипт больше не содержит логику вокруг объекта! 
// Он стал "билетом" для Игрока
public class PickableItem : MonoBehaviour
{
    // Пустой маркер.
}
