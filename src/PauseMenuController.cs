/*
 * Pauses and resumes the game with an animated in-world panel, and routes clicks on that panel's
 * buttons to resume, checkpoint load, main menu or quit. Escape toggles between PauseGame and
 * ResumeGame; each sets _isAnimating and clears it only when its panel sequence completes, so
 * input is ignored mid-animation. Because pausing sets Time.timeScale to 0, the tweens here run on
 * unscaled time. Exits go through CinematicExit, which restores time and volume, then runs the
 * chosen action after the wake-up script's death sequence, or at once if there is no such script.
 */
using UnityEngine;
using DG.Tweening;
using CMF; 
using UnityEngine.SceneManagement; 

public class PauseMenuController : MonoBehaviour
{
    [Header("--- Ссылки ---")]
    public Transform pausePanelPivot; 
    public Camera playerCamera;     
    
    [Header("--- Связь с системами ---")]
    public HUDCONTROLLER hudController; 
    public CameraController cmfCameraController; 
    public CameraMouseInput cmfCameraInput;      

    [Tooltip("Ссылка на обработчик смерти игрока (PlayerDeathHandler)")]
    public PlayerDeathHandler deathHandler; 
    [Tooltip("Ссылка на скрипт синематики пробуждения (WakeUpCinema)")]
    public WakeUpCinema wakeUpScript;

    [Header("--- Кнопка Выхода ---")]
    public DraggableCover draggableCoverScript; 
    public Collider realExitCollider;           

    [Header("--- Настройки Анимации Панели ---")]
    public Vector3 hiddenLocalPos;
    public Vector3 extendedLocalPos;
    public Vector3 finalLocalPos; 

    public Vector3 hiddenLocalRot;
    public Vector3 extendedLocalRot; 
    public Vector3 finalLocalRot; 

    [Header("--- Настройки Логики ---")]
    public float animSpeed = 0.4f;
    public float pauseCooldown = 0.5f;

    public float pauseCameraPitch = 45f;

    // Приватные переменные
    private bool _isPaused = false;
    private bool _isAnimating = false;
    private bool _freeCursor = false;
    
    /// <summary>
    /// Starting far in the past lets the first Escape press pass the cooldown check at any time
    /// after startup.
    /// </summary>
    private float _lastPauseTime = -999f; // ТАЙМЕР ПРОТИВ ABS
    
    private float _originalVolume;
    private float _prePausePitch; 
    /// <summary>
    /// Every collider under the panel, including inactive ones; they stay disabled except while the
    /// panel is fully open, so clicks only reach buttons once it has settled.
    /// </summary>
    private Collider[] _allPanelColliders; 

    void Start()
    {
        pausePanelPivot.localPosition = hiddenLocalPos;
        pausePanelPivot.localRotation = Quaternion.Euler(hiddenLocalRot);

        _originalVolume = AudioListener.volume;
        _allPanelColliders = pausePanelPivot.GetComponentsInChildren<Collider>(true);
        ToggleColliders(false);     

        if (realExitCollider != null)
        {
            realExitCollider.enabled = false; 
        }
    }

    void Update()
    {
        // --- ЖЕСТКАЯ ПРОВЕРКА: ЖДЕМ КОНЦА ТИТРОВ/ПРОБУЖДЕНИЯ ---
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape is ignored during HUD cinematics and until the wake-up sequence has played.
            if (hudController != null && hudController.isCinematic) return;
            if (wakeUpScript != null && !wakeUpScript.hasPlayed) return; // Блокировка до пробуждения

            // Проверка кулдауна
            if (Time.unscaledTime < _lastPauseTime + pauseCooldown) return;

            if (!_isAnimating) 
            {
                // Unscaled time is used because scaled time stands still while paused; with
                // pauseCooldown 0.5, a second press 0.3 s later is dropped.
                _lastPauseTime = Time.unscaledTime; // Запись времени

                if (_isPaused) ResumeGame();
                else PauseGame();
            }
        }

        // The unlock is reapplied every frame while paused, so a cursor lock set elsewhere in the
        // meantime does not persist.
        if (_freeCursor)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        if (_isPaused && !_isAnimating && Input.GetMouseButtonDown(0))
        {
            // The ray goes from the player camera through the mouse position; a button is looked
            // up on the hit collider or any parent, pressed, then its type is handled.
            if (Physics.Raycast(playerCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
            {
                WorldButton btn = hit.collider.GetComponent<WorldButton>();
                if (btn == null) btn = hit.collider.GetComponentInParent<WorldButton>();

                if (btn != null)
                {
                    btn.Press();
                    HandlePauseAction(btn.type);
                }
            }
        }
    }

    void PauseGame()
    {
        _isPaused = true;
        _isAnimating = true;
        _freeCursor = true; 
        // Stopping scaled time is why every tween below uses SetUpdate(true); tweens on scaled
        // time would not advance.
        Time.timeScale = 0f;

        // Audio fades to a tenth of the volume captured in Start, over half a real second.
        DOTween.To(() => AudioListener.volume, x => AudioListener.volume = x, _originalVolume * 0.1f, 0.5f).SetUpdate(true);

        if (cmfCameraInput != null) cmfCameraInput.enabled = false;

        Sequence pauseSequence = DOTween.Sequence().SetUpdate(true);

        if (cmfCameraController != null)
        {
            // The pitch before pausing is stored so ResumeGame can return to it; yaw is held fixed
            // while pitch tweens to pauseCameraPitch.
            _prePausePitch = cmfCameraController.GetCurrentXAngle();
            float currentYaw = cmfCameraController.GetCurrentYAngle();

            DOTween.To(() => cmfCameraController.GetCurrentXAngle(), 
                       x => cmfCameraController.SetRotationAngles(x, currentYaw), 
                       pauseCameraPitch, 
                       animSpeed)
                   .SetUpdate(true);
        }

        // The panel moves in two halves of animSpeed: first to the extended pose, then to the
        // final pose with an OutBack overshoot of 0.4.
        pauseSequence.Append(pausePanelPivot.DOLocalMove(extendedLocalPos, animSpeed * 0.5f).SetEase(Ease.OutCubic));
        pauseSequence.Join(pausePanelPivot.DOLocalRotateQuaternion(Quaternion.Euler(extendedLocalRot), animSpeed * 0.5f).SetEase(Ease.OutCubic)); 

        pauseSequence.Append(pausePanelPivot.DOLocalMove(finalLocalPos, animSpeed * 0.5f).SetEase(Ease.OutBack, 0.4f));
        pauseSequence.Join(pausePanelPivot.DOLocalRotateQuaternion(Quaternion.Euler(finalLocalRot), animSpeed * 0.5f).SetEase(Ease.OutBack, 0.4f));

        pauseSequence.OnComplete(() => {
            ToggleColliders(true);
            _isAnimating = false;
        });
    }

    void ResumeGame()
    {
        _isAnimating = true;
        // Colliders go off first so no button can be clicked while the panel retracts.
        ToggleColliders(false);
        DOTween.To(() => AudioListener.volume, x => AudioListener.volume = x, _originalVolume, 0.3f).SetUpdate(true);
        _freeCursor = false;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (cmfCameraController != null)
        {
            float currentYaw = cmfCameraController.GetCurrentYAngle();
            DOTween.To(() => cmfCameraController.GetCurrentXAngle(), 
                       x => cmfCameraController.SetRotationAngles(x, currentYaw), 
                       _prePausePitch, 
                       animSpeed * 0.5f)
                   .SetUpdate(true);
        }

        Sequence resumeSequence = DOTween.Sequence().SetUpdate(true);

        if (draggableCoverScript != null) draggableCoverScript.ForceCloseSmooth();

        resumeSequence.Append(pausePanelPivot.DOLocalRotateQuaternion(Quaternion.Euler(extendedLocalRot), animSpeed * 0.5f).SetEase(Ease.InBack, 0.4f));
        resumeSequence.Join(pausePanelPivot.DOLocalMove(extendedLocalPos, animSpeed * 0.5f).SetEase(Ease.InBack, 0.4f));

        // Game time and camera input return midway, once the panel is back at its extended pose
        // and before it hides.
        resumeSequence.AppendCallback(() => {
            Time.timeScale = 1f;
            if (cmfCameraInput != null) cmfCameraInput.enabled = true;
        });

        resumeSequence.Append(pausePanelPivot.DOLocalRotateQuaternion(Quaternion.Euler(hiddenLocalRot), animSpeed * 0.5f).SetEase(Ease.InQuad));
        resumeSequence.Join(pausePanelPivot.DOLocalMove(hiddenLocalPos, animSpeed * 0.5f).SetEase(Ease.InQuad));

        // Until this runs, _isAnimating keeps blocking both Escape and panel clicks.
        resumeSequence.OnComplete(() => {
            _isPaused = false;
            _isAnimating = false;
        });
    }

    void ToggleColliders(bool state)
    {
        if (_allPanelColliders == null) return;
        foreach (Collider c in _allPanelColliders)
        {
            if (c != null) c.enabled = state;
        }
    }

    void HandlePauseAction(WorldButton.ButtonType type)
    {
        switch (type)
        {
            case WorldButton.ButtonType.Continue:
                ResumeGame();
                break;

            case WorldButton.ButtonType.LoadCheckpoint:
                // Проверяем SaveManager
                if (SaveManager.Instance != null && SaveManager.Instance.HasSave())
                {
                    CinematicExit(() => { 
                        SaveManager.Instance.LoadGame(); 
                    });
                }
                else
                {
                    Debug.LogWarning("Нет файла сохранения! Кнопка ничего не делает.");
                }
                break;

            case WorldButton.ButtonType.ReturnToMainMenu:
                CinematicExit(() => SceneManager.LoadScene("MainMenu"));
                break;

            // An ExitCover press does nothing here beyond the button's own Press.
            case WorldButton.ButtonType.ExitCover:
                break;

            case WorldButton.ButtonType.ExitGame:
                    CinematicExit(() => Application.Quit());
                break;
        }
    }

    void CinematicExit(System.Action onDeathComplete)
    {
        _isAnimating = true;
        ToggleColliders(false);
        _freeCursor = false;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // Killing the panel tweens without completing them means no pending pause or resume
        // OnComplete runs, so _isAnimating stays true and input stays blocked for the rest of the
        // exit.
        pausePanelPivot.DOKill(false);
        // Normal time is restored before the cinematic starts, and audio fades back to the
        // Start-time level over 0.1 real seconds.
        Time.timeScale = 1f; 

        DOTween.To(() => AudioListener.volume, x => AudioListener.volume = x, _originalVolume, 0.1f).SetUpdate(true);

        if (wakeUpScript != null)
        {
            wakeUpScript.PlayDeath(() => {
                onDeathComplete?.Invoke();
            });
        }
        else
        {
            onDeathComplete?.Invoke();
        }
    }
}
