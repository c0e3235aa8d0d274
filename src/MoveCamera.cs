using UnityEngine;

public class MoveCamera : MonoBehaviour
{
    [SerializeField] private Transform cameraPosition;
    
    /// <summary>
    /// Copies only position; PlayerLook sets the rotation.
    /// </summary>
    void Update()
    {
        //отвечает за позицию камеры.
        //без него Update() с камерой будет криво работать. 
        transform.position = cameraPosition.position;
    }

    /*
    Как поставить красиво ...
    камеру аттачим к одному из объектов который на игроке расположен.
    Если камера будет главной то сразу в палм аттачим и сразу в [SerializeField] добавляем

    После этого скрипт вешаем на сам голд аттач созданный. 
    */
}
