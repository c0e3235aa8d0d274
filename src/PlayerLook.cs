using UnityEngine;

/// <summary>
/// The camera gets pitch and yaw; orientation gets only yaw, so it stays level.
/// </summary>
public class PlayerLook : MonoBehaviour
{
    [SerializeField] private float sensX;
    [SerializeField] private float sensY;
    
    [SerializeField] private Transform cam;
    [SerializeField] private Transform orientation;

    float mouseX;
    float mouseY;

    /// <summary>
    /// With multiplier 0.01, a sensitivity of 100 turns one unit of raw mouse delta into one
    /// degree.
    /// </summary>
    float multiplier = 0.01f;

    float xRotation;
    float yRotation;

    private void Start() 
    {
        Cursor.lockState = CursorLockMode.Confined;
        Cursor.visible = false;
    }

    private void Update() 
    {
        //На эти значения мы можем накладывать доп коэффициенты типа чувствительности и тд. Главное помнить, что 
        //маус 1 и 2 отвечает за различные движения 1 == х и 2 == y двигатлеь мыши таким образом действует
        //мы можем задавать движение камере по двум осям
        mouseX = Input.GetAxisRaw("Mouse X");
        mouseY = Input.GetAxisRaw("Mouse Y");
        

        yRotation += mouseX * sensX * multiplier;
        xRotation -= mouseY * sensY * multiplier;

        // The ±90 clamp stops the view from turning over the top.
        xRotation = Mathf.Clamp(xRotation, -90f, 90f);

        //параметры для мыши x меняет то что мы видим y то где мы находимся нам и даем возможность вращения
        //вообще мы перемещаем только y ось и x и z не двигаются т.к. нам нужен лишь обзор по бокам и как(кругом так скажем)
        cam.transform.rotation = Quaternion.Euler(xRotation, yRotation, 0); 
        orientation.transform.rotation = Quaternion.Euler(0, yRotation, 0);
    }
}
