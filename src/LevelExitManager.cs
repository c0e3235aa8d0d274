/*
 * Loads the main menu scene when Escape is pressed, or when a collider tagged playerTag enters
 * this trigger.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelExitManager : MonoBehaviour
{
    [Header("Настройки")]
    [Tooltip("Имя сцены главного меню")]
    public string mainMenuSceneName = "MainMenu";

    [Tooltip("Тег игрока (чтобы только он вызывал триггер)")]
    public string playerTag = "Player";

    void Update()
    {
        // Проверяем, нажал ли игрок Esc
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("Нажат Escape. Переход в главное меню...");
            GoToMainMenu();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Проверяем, коснулся ли игрок триггера
        if (other.CompareTag(playerTag))
        {
            Debug.Log("Игрок упал в яму. Переход в главное меню...");
            GoToMainMenu();
        }
    }

    /// <summary>
    /// Both paths come here. The cursor is unlocked and shown first, because PlayerLook confines
    /// and hides it during play.
    /// </summary>
    private void GoToMainMenu()
    {
        // Восстанавливаем курсор перед выходом
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        // Загружаем сцену
        SceneManager.LoadScene(mainMenuSceneName);
    }
}
