using UnityEngine;

// Помещаем на любой 3D-объект, на который игрок сможет кликнуть для взаимодействия с паузой
public class PauseInteractable : MonoBehaviour
{
    public enum PauseAction { Continue, Save, ExitCover, RealExit }
    
    /// <summary>
    /// Chosen per object in the Inspector; this class holds no behavior.
    /// </summary>
    public PauseAction type;
}
