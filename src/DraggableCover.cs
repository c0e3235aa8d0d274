/*
 * Lets the player open a hinged cover by clicking it and dragging the mouse vertically. Mouse
 * travel becomes a 0–1 progress value that blends the closed and open local rotations. On release,
 * progress of at least one half snaps the cover open with a DOTween rotation and enables the exit
 * collider; anything lower slams it shut and disables the collider. Update and the snap and close
 * methods share the progress, drag and open fields, and ForceClose and ForceCloseSmooth reset all
 * three from outside. Every tween ignores time scale, so the cover still moves while the game is
 * paused.
 */
using UnityEngine;
using DG.Tweening;

public class DraggableCover : MonoBehaviour
{
    [Header("Ссылки")]
    public Camera playerCamera; 
    /// <summary>
    /// Enabled only while the cover sits snapped open; every closing path disables it before or
    /// without any tween.
    /// </summary>
    public Collider realExitCollider; // Коллайдер выхода. На старте отключен.
    
    [Header("Оси и Вращение")]
    public Vector3 closedRotation = Vector3.zero; 
    public Vector3 openRotation = new Vector3(-120f, 0, 0);

    [Header("Настройки Тяги")]
    public float dragSensitivity = 0.005f; 

    [Header("Звуки")]
    public AudioClip dragSound;    
    public AudioClip latchSound;   
    public AudioClip slamSound;    

    // Внутренние переменные
    private bool _isDragging = false;
    private bool _isOpen = false;
    /// <summary>
    /// Zero is closed and one is open; dragging clamps it, and SnapOpen and both close paths set it
    /// to exactly 1 or 0.
    /// </summary>
    private float _progress = 0f; 
    
    /// <summary>
    /// The mouse height and progress are captured at the press so the drag is relative and resumes
    /// from wherever the cover already was.
    /// </summary>
    private float _mouseStartY;
    private float _progressAtStart;
    private AudioSource _audio;

    private void Start()
    {
        _audio = GetComponent<AudioSource>();
        // Adds a source when none exists, so the later PlayOneShot calls always have a target.
        if (_audio == null) _audio = gameObject.AddComponent<AudioSource>();
        _audio.playOnAwake = false;

        // Стартовый поворот
        transform.localRotation = Quaternion.Euler(closedRotation);
        
        // На старте дверь заперта
        if (realExitCollider != null) 
        {
            realExitCollider.enabled = false; 
        }
    }

    private void Update()
    {
        // 1. Считываем клик мыши
        if (Input.GetMouseButtonDown(0))
        {
            // Пускаем луч из камеры через позицию курсора
            Ray ray = playerCamera.ScreenPointToRay(Input.mousePosition);
            // Only the first collider along the ray counts, so any object in front of the cover
            // blocks the grab.
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                // Проверяем, попал ли луч в крышку или её дочерний объект.
                if (hit.collider.transform == transform || hit.collider.transform.IsChildOf(transform))
                {
                    _isDragging = true;
                    _mouseStartY = Input.mousePosition.y;
                    _progressAtStart = _progress;
                    
                    // При тяге – убиваем активные твины (анимации)
                    transform.DOKill(); 
                }
            }
        }

        // 2. Пока зажата - двигаем
        if (Input.GetMouseButton(0) && _isDragging)
        {
            // Example: grabbed at 0.2, the mouse moves up 100 pixels, and 0.2 + 100 × 0.005 gives
            // 0.7; moving below the start point lowers progress instead.
            float mouseDelta = Input.mousePosition.y - _mouseStartY;
            _progress = _progressAtStart + (mouseDelta * dragSensitivity);
            // The clamp keeps the blend between the two end rotations, however far the mouse
            // travels.
            _progress = Mathf.Clamp01(_progress); 

            // Плавный поворот (без тряски) 
            transform.localRotation = Quaternion.Lerp(Quaternion.Euler(closedRotation), Quaternion.Euler(openRotation), _progress);
        }

        // 3. Отпускаем мышку
        if (Input.GetMouseButtonUp(0) && _isDragging)
        {
            // The flag is cleared first, so the next frame stops following the mouse whichever way
            // the cover settles.
            _isDragging = false;

            // Exactly 0.5 counts as open.
            if (_progress >= 0.5f)
            {
                SnapOpen();
            }
            else
            {
                SlamShut();
            }
        }
    }

    private void SnapOpen()
    {
        _isOpen = true;
        _progress = 1f;
        
        // The tween starts from the cover's current rotation. OutBack with overshoot 0.6 swings it
        // slightly past open before it settles.
        transform.DOLocalRotateQuaternion(Quaternion.Euler(openRotation), 0.2f)
            .SetEase(Ease.OutBack, 0.6f).SetUpdate(true); // SetUpdate(true) - анимация работает даже во время паузы.

        if (latchSound != null) _audio.PlayOneShot(latchSound);

        // Включаем коллайдер выхода.
        if (realExitCollider != null) 
        {
             // The exit becomes usable at the start of the snap tween, not when it finishes.
             realExitCollider.enabled = true; 
        }
    }

    private void SlamShut()
    {
        _isOpen = false;
        // Progress drops to zero at once, so a new grab during the closing tween starts from
        // closed rather than from the visible angle.
        _progress = 0f;

        // Снова отключаем выход.
        if (realExitCollider != null) 
        {
             realExitCollider.enabled = false; 
        }

        // The slam sound plays only when the tween completes; a DOKill from a new grab stops it
        // first, and the sound then never plays.
        transform.DOLocalRotateQuaternion(Quaternion.Euler(closedRotation), 0.2f)
            .SetEase(Ease.InQuad)
            .SetUpdate(true) 
            .OnComplete(() => 
            {
                if (slamSound != null) _audio.PlayOneShot(slamSound);
            });
    }

public void ForceCloseSmooth()
{
    // Returns early when the cover is already closed and at rest, so an idle cover starts no
    // tween.
    if (!_isOpen && _progress == 0f) return;

    _isOpen = false;
    // Clearing the drag flag during a press cancels the grab, so the later mouse release neither
    // snaps nor slams.
    _isDragging = false;
    _progress = 0f;

    if (realExitCollider != null) 
    {
        realExitCollider.enabled = false; 
    }

    // Плавно закрываем без звука удара, игнорируя паузу
    transform.DOLocalRotateQuaternion(Quaternion.Euler(closedRotation), 0.3f)
        .SetEase(Ease.InOutQuad)
        .SetUpdate(true);
}

    // Полезная функция для перезапуска уровня, если нужно сбросить крышку мгновенно
    public void ForceClose()
    {
        // Полностью останавливаем любые анимации
        transform.DOKill();
        
        _isOpen = false;
        _isDragging = false;
        _progress = 0f;
        // The rotation is set directly after killing tweens, so the cover is closed in the same
        // frame.
        transform.localRotation = Quaternion.Euler(closedRotation);
        
        if (realExitCollider != null) 
        {
             realExitCollider.enabled = false; 
        }
    }
}
