/*
 * Runs a 3D main menu in which a console pivot turns between panels, clicks on world buttons are
 * routed by raycast, and the start button plays a fall through a trapdoor before the game scene
 * loads. _isBusy gates all input. It is set during the opening light animation and during each
 * panel rotation, and once the start sequence begins it is never cleared. Start builds one DOTween
 * sequence that fades in the menu light and then the icon glows. Only when that sequence completes
 * does the flicker coroutine start, and StartGameSequence prevents or stops it through
 * _gameStarted and StopAllCoroutines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class MenuController : MonoBehaviour
{
    [Header("--- Ссылки ---")]
    public Transform consolePivot;
    public Transform trapdoor;
    public Transform playerCamera;
    public Light menuLight;
    public Transform redButtonCap;

    [Header("--- 3D Иконки ---")]
    public Renderer[] iconRenderers;
    public Light[] iconLights;

    [Header("--- Настройки Свечения (HDR) ---")]
    [ColorUsage(true, true)]
    public Color iconGlowColor = new Color(1f, 0.1f, 0.1f) * 4f;
    public float iconLightIntensity = 2f;
    public float glowDelay = 0.5f;

    [Header("--- Остальное ---")]
    public float rotateSpeed = 0.8f;
    public float buttonPressDepth = -0.04f;
    public float minFlickerDelay = 3f;
    public float maxFlickerDelay = 10f;
    [Range(0f, 1f)]
    public float flickerDimmer = 0.3f;
    public string gameSceneName = "TheGame";

    [Header("--- Звуки ---")]
    public AudioSource trapdoorSound;
    public AudioSource windSound;

    /// <summary>
    /// These are Y rotations of consolePivot in degrees. RotateToAngle tweens to them along the
    /// shortest path, so going from 90 to 180 turns by 90 degrees.
    /// </summary>
    public float angleMenu = 0f;
    public float angleSettings = 90f;
    public float angleCredits = -90f;
    public float angleButtonPanel = 180f;

    /// <summary>
    /// While this is true, Update ignores clicks and HandleMenuAction returns early.
    /// </summary>
    private bool _isBusy = false;
    /// <summary>
    /// Set once the start sequence begins, so the intro's completion callback does not start the
    /// flicker.
    /// </summary>
    private bool _gameStarted = false;
    /// <summary>
    /// The inspector intensity of menuLight, captured in Start. The intro fades up to it, and the
    /// flicker scales around it.
    /// </summary>
    private float _baseIntensity;

    void Start()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Input stays blocked until the light fade finishes. With the defaults that is a 0.5 s
        // pause plus a 2 s fade, so clicks are accepted 2.5 s in.
        _isBusy = true;
        _baseIntensity = menuLight.intensity;
        menuLight.intensity = 0f;

        // Using renderer.material gives each icon its own material instance, so the emission
        // changes affect only these renderers. Each icon starts black so the fade has a dark
        // starting point.
        foreach (Renderer r in iconRenderers)
        {
            if (r != null)
            {
                r.material.EnableKeyword("_EMISSION");
                r.material.SetColor("_EmissionColor", Color.black);
            }
        }
        foreach (Light l in iconLights)
        {
            if (l != null) l.intensity = 0f;
        }

        Sequence turnOnSequence = DOTween.Sequence();
        turnOnSequence.AppendInterval(0.5f); // <--- Пауза после запуска игры
        turnOnSequence.Append(menuLight.DOIntensity(_baseIntensity, 2f).SetEase(Ease.OutBounce));
        // Clicks become possible here while the icons are still dark. With the defaults glowStart
        // is 0.5 + 2 + 0.5 = 3 s, and the whole sequence ends at 4.5 s.
        turnOnSequence.AppendCallback(() => _isBusy = false);

        turnOnSequence.AppendInterval(glowDelay); // <--- Пауза после полного включения света
        // A Join would start at the pause's start, so the fades are inserted at its end.
        float glowStart = turnOnSequence.Duration();

        foreach (Renderer r in iconRenderers)
        {
            if (r != null)
            {
                // Every icon fade starts at glowStart, together rather than one after another.
                turnOnSequence.Insert(glowStart, r.material.DOColor(iconGlowColor, "_EmissionColor", 1.5f).SetEase(Ease.InOutQuad));
            }
        }
        foreach (Light l in iconLights)
        {
            if (l != null)
            {
                turnOnSequence.Insert(glowStart, l.DOIntensity(iconLightIntensity, 1.5f).SetEase(Ease.InOutQuad));
            }
        }

        // Flicker starts only after every intro tween ends, so it never competes with the
        // intensity tween, and not once the game has started.
        turnOnSequence.OnComplete(() => { if (!_gameStarted) StartCoroutine(LightFlickerRoutine()); });
    }

    /// <summary>
    /// Loops until StopAllCoroutines stops it. With the defaults it waits 3 to 10 s, then flickers
    /// 1 to 3 times, because integer Random.Range excludes the upper bound of 4.
    /// </summary>
    IEnumerator LightFlickerRoutine()
    {
        while (true)
        {
            float waitTime = Random.Range(minFlickerDelay, maxFlickerDelay);
            yield return new WaitForSeconds(waitTime);

            int flickerCount = Random.Range(1, 4);
            for (int i = 0; i < flickerCount; i++)
            {
                // Each flicker dips to between 10% and flickerDimmer of the base, 10% to 30% by
                // default, then jumps to 80% to 120%, each for a few hundredths of a second.
                menuLight.intensity = _baseIntensity * Random.Range(0.1f, flickerDimmer);
                yield return new WaitForSeconds(Random.Range(0.02f, 0.08f));
                menuLight.intensity = _baseIntensity * Random.Range(0.8f, 1.2f);
                yield return new WaitForSeconds(Random.Range(0.02f, 0.1f));
            }

            // Restores the exact base so the last random value does not persist until the next
            // burst.
            menuLight.intensity = _baseIntensity;
        }
    }

    void Update()
    {
        // Needs a Camera component on playerCamera. Hits with no WorldButton on the collider or
        // its parents do nothing.
        if (Input.GetMouseButtonDown(0) && !_isBusy)
        {
            Ray ray = playerCamera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit))
            {
                WorldButton btn = hit.collider.GetComponent<WorldButton>();
                // A button may sit above its collider in the hierarchy, so the parent chain is
                // searched when the hit object has none.
                if (btn == null) btn = hit.collider.GetComponentInParent<WorldButton>();

                if (btn != null)
                {
                    // Press runs before the action for every button type, including ExitGame and
                    // ACTIVATE.
                    btn.Press();
                    HandleMenuAction(btn.type);
                }
            }
        }
    }

    void HandleMenuAction(WorldButton.ButtonType type)
    {
        if (_isBusy) return;
        switch (type)
        {
            case WorldButton.ButtonType.BackToMenu: RotateToAngle(angleMenu); break;
            case WorldButton.ButtonType.GoToSettings: RotateToAngle(angleSettings); break;
            case WorldButton.ButtonType.GoToCredits: RotateToAngle(angleCredits); break;
            case WorldButton.ButtonType.GoToRedButton: RotateToAngle(angleButtonPanel); break;
            case WorldButton.ButtonType.ACTIVATE: StartGameSequence(); break;
            case WorldButton.ButtonType.ExitGame: Application.Quit(); break;
            default: break;
        }
    }

    void RotateToAngle(float targetAngleY)
    {
        // Blocks input until the rotation completes. rotateSpeed is the duration in seconds, and
        // InOutBack overshoots the target before settling.
        _isBusy = true;
        Vector3 targetRotation = new Vector3(0, targetAngleY, 0);
        consolePivot.DORotate(targetRotation, rotateSpeed, RotateMode.Fast)
                    .SetEase(Ease.InOutBack)
                    .OnComplete(() => _isBusy = false);
    }

    /// <summary>
    /// Public, so it can also be triggered from outside. It leaves _isBusy set for good, since the
    /// scene is replaced at the end.
    /// </summary>
    public void StartGameSequence()
    {
        _isBusy = true;
        _gameStarted = true;
        // Stops the flicker coroutine so it cannot change menuLight during the fall.
        StopAllCoroutines();
        Sequence anim = DOTween.Sequence();

        if (redButtonCap != null)
            anim.Append(redButtonCap.DOLocalMoveY(buttonPressDepth, 0.15f).SetEase(Ease.OutQuad));

        anim.AppendInterval(0.2f);

        anim.AppendCallback(() =>
        {
            // The shake is a separate tween started by the callback, so it runs alongside the
            // trapdoor slide rather than delaying it.
            playerCamera.DOShakePosition(0.3f, 0.25f, 10, 90, false, true);
        });
        anim.AppendCallback(() => { if (trapdoorSound != null) trapdoorSound.Play(); });
        anim.Append(trapdoor.DOMoveX(5f, 0.3f).SetEase(Ease.InOutQuad));

        // Ends the shake immediately so it stops moving the camera before the fall tween starts.
        anim.AppendCallback(() => playerCamera.DOKill(true));
        anim.AppendCallback(() => { if (windSound != null) windSound.Play(); });

        // Computed now, when the sequence is built, from the camera's pose before any shake: 35
        // units down and 8 units back against its forward direction.
        Vector3 targetPos = playerCamera.position + Vector3.down * 35f - playerCamera.forward * 8f;

        anim.Append(playerCamera.DOMove(targetPos, 1.6f).SetEase(Ease.InCubic));
        // Joined with the fall, so the camera pitches to look straight down over 1.4 s while
        // falling for 1.6 s.
        anim.Join(playerCamera.DORotate(new Vector3(90, 0, 0), 1.4f, RotateMode.Fast).SetEase(Ease.InOutSine));

        // Holds the scene change until the wind clip has played. A 3 s clip, or the 3 s fallback
        // when there is none, adds 1.4 s after the 1.6 s fall. A clip shorter than 1.6 s adds
        // nothing.
        float windDuration = (windSound != null && windSound.clip != null) ? windSound.clip.length : 3.0f;
        float waitTime = windDuration - 1.6f;

        if (waitTime > 0) anim.AppendInterval(waitTime);

        anim.OnComplete(() => { SceneManager.LoadScene(gameSceneName); });
    }
}
