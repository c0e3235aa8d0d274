/*
 * Fades the menu light up on start, then fades in the icons' emission and lights, and once that
 * intro ends runs a loop of random flickers on the menu light. Mouse clicks are raycast from the
 * player camera to a WorldButton, which is pressed and whose type picks a menu action: turn the
 * console pivot to a set Y angle, run the start sequence, or quit. _isBusy blocks clicks while a
 * turn or the start sequence runs, and _gameStarted keeps the flicker from starting once the game
 * begins.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class IconLight : MonoBehaviour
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
    [Range(0f, 1f)] public float flickerDimmer = 0.3f; 
    public float angleMenu;
    public float angleSettings = 90f;
    public float angleCredits = -90f;
    public float angleButtonPanel = 180f;
    
    private bool _isBusy;
    private bool _gameStarted;
    private float _baseIntensity;

    void Start()
    {
        // The inspector intensity becomes the target of the intro fade and the baseline every
        // flicker is scaled from; the light is then zeroed so the scene opens dark.
        _baseIntensity = menuLight.intensity;
        menuLight.intensity = 0f;

        foreach (var r in iconRenderers)
        {
            if (r != null)
            {
                // The emission keyword is switched on before any tween so the later _EmissionColor
                // fade is visible; starting at black keeps the icons unlit until the intro reaches
                // them.
                r.material.EnableKeyword("_EMISSION");
                r.material.SetColor("_EmissionColor", Color.black);
            }
        }

        foreach (var lightRef in iconLights)
        {
            if (lightRef != null) lightRef.intensity = 0f;
        }

        // Intro timeline with the defaults: 0.5 s pause, 2 s bounce to full light, then glowDelay
        // 0.5 s, so glowStart is 3.0 and the icon fades run from 3.0 to 4.5 s.
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(0.5f); 
        seq.Append(menuLight.DOIntensity(_baseIntensity, 2f).SetEase(Ease.OutBounce));

        seq.AppendInterval(glowDelay); 
        // A Join would start at the pause's start, so the fades are inserted at its end.
        float glowStart = seq.Duration();

        foreach (var r in iconRenderers)
        {
            if (r != null)
            {
                seq.Insert(glowStart, r.material.DOColor(iconGlowColor, "_EmissionColor", 1.5f).SetEase(Ease.InOutQuad));
            }
        }

        foreach (var lightRef in iconLights)
        {
            if (lightRef != null)
            {
                seq.Insert(glowStart, lightRef.DOIntensity(iconLightIntensity, 1.5f).SetEase(Ease.InOutQuad));
            }
        }

        // The flicker starts only after the intro, so it never fights the fade tweens on the same
        // light, and not once the start sequence has begun.
        seq.OnComplete(() => { if (!_gameStarted) StartCoroutine(LightFlickerRoutine()); });
    }

    private IEnumerator LightFlickerRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(minFlickerDelay, maxFlickerDelay));
            // The integer Random.Range excludes its upper bound, so a burst has 1 to 3 flickers.
            int flickerCount = UnityEngine.Random.Range(1, 4); 
            for (int i = 0; i < flickerCount; i++)
            {
                // Dims to between 10% and flickerDimmer of the baseline; with a baseline of 5 and
                // flickerDimmer 0.3 that is 0.5 to 1.5.
                menuLight.intensity = _baseIntensity * UnityEngine.Random.Range(0.1f, flickerDimmer);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.02f, 0.08f));
                menuLight.intensity = _baseIntensity * UnityEngine.Random.Range(0.8f, 1.2f);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.02f, 0.1f));
            }
            // Each flash may overshoot to 80–120%, so the exact baseline is restored after the
            // burst.
            menuLight.intensity = _baseIntensity;
        }
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0) && !_isBusy)
        {
            // playerCamera must carry a Camera component; it is looked up on every click.
            Ray ray = playerCamera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                // Сначала пробуем взять скрипт с самого попавшего объекта
                WorldButton btn = hit.collider.GetComponent<WorldButton>();
                
                // ЕСЛИ на ручке/панели скрипта нет, ищем его у РОДИТЕЛЯ (в кнопке).
                if (btn == null)
                {
                    btn = hit.collider.GetComponentInParent<WorldButton>();
                }

                if (btn != null)
                {
                    btn.Press();
                    HandleMenuAction(btn.type);
                }
            }
        }
    }

    private void HandleMenuAction(WorldButton.ButtonType type)
    {
        if (_isBusy) return;

        switch (type)
        {
            case WorldButton.ButtonType.BackToMenu:
                // Ручка в исходное положение (пульт не двигается)
                RotateToAngle(angleMenu);
                break;

            case WorldButton.ButtonType.GoToSettings:
                RotateToAngle(angleSettings);
                break;

            case WorldButton.ButtonType.GoToCredits:
                RotateToAngle(angleCredits);
                break;

            case WorldButton.ButtonType.GoToRedButton:
                RotateToAngle(angleButtonPanel);
                break;

            case WorldButton.ButtonType.ACTIVATE:
                StartGameSequence();
                break;
            
            case WorldButton.ButtonType.ExitGame:
                Application.Quit();
                break;
        }
    }

    private void RotateToAngle(float targetAngleY)
    {
        // Stays true until the rotation tween completes; rotateSpeed is passed as the tween's
        // duration in seconds, and the angle is absolute, not added to the current one.
        _isBusy = true;

        // Используем консольную ось вращения
        consolePivot.DORotate(new Vector3(0, targetAngleY, 0), rotateSpeed)
            .SetEase(Ease.InOutBack)
            .OnComplete(() => _isBusy = false);
    }

    private void StartGameSequence()
    {
        // Nothing resets _isBusy afterwards, so no later click is handled once the start sequence
        // begins.
        _isBusy = true;
        _gameStarted = true;
        // Stops a flicker loop that is already running; _gameStarted covers an intro that has not
        // finished yet.
        StopAllCoroutines();

        Sequence seq = DOTween.Sequence();

        // --- ЭТАП 1: ДАВИМ ALL IN ---
        if (redButtonCap != null)
        {
            seq.Append(redButtonCap.DOLocalMoveY(buttonPressDepth, 0.15f).SetEase(Ease.OutQuad));
        }

        seq.AppendInterval(0.2f); 
        // The shake runs as its own tween, started from the callback, so it does not lengthen the
        // sequence.
        seq.AppendCallback(() => playerCamera.DOShakePosition(0.3f, 0.25f, 10, 90f));

        // --- ЭТАП 2: ТАНЕЦ В ПРОПАСТЬ (Охота на призрака) ---
        seq.Append(trapdoor.DOMoveX(5f, 0.3f).SetEase(Ease.InOutQuad));
        // Completing the camera's tweens (the shake) before the drop keeps the shake from moving
        // the camera at the same time as DOMove.
        seq.AppendCallback(() => playerCamera.DOKill(true)); 
        
        // The target is fixed when the sequence is built, not when the drop starts; a camera at
        // (0,2,0) facing +Z gives (0,-33,-8).
        Vector3 dropTarget = playerCamera.position + Vector3.down * 35f - playerCamera.forward * 8f;
        seq.Append(playerCamera.DOMove(dropTarget, 1.6f).SetEase(Ease.InCubic));
        // Joined, the pitch to 90° runs alongside the drop and ends 0.2 s before it.
        seq.Join(playerCamera.DORotate(new Vector3(90f, 0f, 0f), 1.4f).SetEase(Ease.InOutSine));

        seq.OnComplete(() => {
            Debug.Log(">>> LOAD SCENE NOW <<<");
        });
    }
}
