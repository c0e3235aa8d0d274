using UnityEngine;

/// <summary>
/// Lets the lever reach its on position only when both slots hold magnets.
/// </summary>
public class CircuitLeverCondition : MonoBehaviour
{
    [Header("Ссылки")]
    [Tooltip("Тот самый универсальный рычаг на этом же объекте")]
    public Lever myLever; 

    [Header("Условия")]
    public MagnetSlot slot1;
    public MagnetSlot slot2;

    public void TryActivate()
    {
        if (myLever == null) return;

        // Если рычаг УЖЕ ВКЛЮЧЕН, мы полностью игнорируем нажатие
        if (myLever.isOn) return; 

        // Если в слотах есть магниты:
        if (slot1 != null && slot1.IsFilled && slot2 != null && slot2.IsFilled)
        {
            // РАЗРЕШАЕМ рычагу двигаться к ВКЛЮЧЕННОМУ положению
            myLever.Toggle(); 
        }
        else
        {
            // Во всех остальных случаях (пустые слоты, попытки включить)
            // Делаем мгновенный возврат назад
            myLever.isOn = true;
            myLever.ForceReject();
        }
    }
}
