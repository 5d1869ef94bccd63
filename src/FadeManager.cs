using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Wizards.UI;

public class FadeManager : MonoBehaviour 
{
    private Image image;
    private Canvas canvas;
    private float currentAlpha;
    public Color colour;
    public bool startFadedOut;
    public bool fadeInOnStart;
    public float defaultFadeTime;
    public bool skipFade;
    private bool fadeRunning;

    void Awake()
    {
        image = GetComponentInChildren<Image>();
        canvas = GetComponent<Canvas>();
        image.color = colour;
        currentAlpha = startFadedOut ? 1f : 0f;
        fadeRunning = false;
        UpdateFade();
    }

    void Start()
    {
        // Fades in only if the overlay starts with some cover, so startFadedOut is what gives it
        // something to fade.
        if(fadeInOnStart && currentAlpha > 0)
        {
            FadeIn();
        }
    }
    
    public Coroutine FadeIn(float _time = -1f)
    {
        if(_time < 0f)
        {
            _time = defaultFadeTime;
        }
        // Stop any Coroutines that are running
        StopAllCoroutines();

        // Start a new fade to our desired alpha
        return StartCoroutine(FadeRoutine(_time, 0f));
    }

    public void FadeToWhite(float _time = .1f)
    {
        // The colour set here stays in place after later fades.
        image.color = Color.white;
        FadeOut(_time);
    }

    public Coroutine FadeOut(float _time = -1f)
    {
        if(_time < 0f)
        {
            _time = defaultFadeTime;
        }
        // Stop any Coroutines that are running
        StopAllCoroutines();

        // Start a new fade to our desired alpha
        return StartCoroutine(FadeRoutine(_time, 1f));
    }

    public Coroutine FadeOutDelayed(float _delay, float _time = -1f)
    {
        if(_time < 0f)
        {
            _time = defaultFadeTime;
        }
        // Stop any Coroutines that are running
        StopAllCoroutines();

        // Start a new fade to our desired alpha
        return StartCoroutine(DelayedFadeRoutine(_delay, _time, 1f));
    }

    private bool MenuBlocksFade()
    {
        // If we're on the in game menu and not in a special scene, interrupt the fade
        return Mode.InGameMenu() && !Managers.InGameMenu.inSpecialMenuScene && 
                !(Managers.InGameMenu.MenuMode == MenuMode.missionCharacterSelect);
    }

    private IEnumerator DelayedFadeRoutine(float _delay, float _time, float _goalAlpha)
    {
        fadeRunning = true;
        // fadeRunning is already true during the delay, so FadeIsInProgress reports the wait as
        // well.
        yield return new WaitForSeconds(_delay);
        yield return StartCoroutine(FadeRoutine(_time, _goalAlpha));
    }

    private IEnumerator FadeRoutine(float _time, float _goalAlpha)
    {
        fadeRunning = true;
        // Get the starting alpha
        float _startAlpha = currentAlpha;
        
        // Uses real time, so the fade still runs while time scale is zero.
        float _endTime = Time.realtimeSinceStartup + _time;
        // With skipFade set, the loop is skipped and the alpha jumps straight to the goal below.
        while(Time.realtimeSinceStartup < _endTime && !skipFade)
        {
            // Slide the end time if the menu is showing
            if(MenuBlocksFade())
            {
                // While the menu blocks the fade, the end time keeps sliding, so the fade only
                // starts counting once the menu stops blocking it.
                _endTime = Time.realtimeSinceStartup + _time;
                yield return null;
            }
            else
            {
                // Determine how far into the fade we should be
                float _lerp = 1f - ((_endTime - Time.realtimeSinceStartup) / _time);

                // Lerp the current alpha between our start and end
                currentAlpha = Mathf.Lerp(_startAlpha, _goalAlpha, _lerp);
                
                UpdateFade();
                yield return null;
            }
        }
        // Only a fade to full cover sends the fade-out-finished message, and it is sent before the
        // final alpha is applied.
        if(_goalAlpha >= 1f)
        {
            Managers.Instructions.HandleMessage(InstructionManager.fadeOutFinishedMessage);
        }
        // When the fade is complete, set the alpha to our desired value
        currentAlpha = _goalAlpha;
        
        UpdateFade();
        fadeRunning = false;
    }

    private void UpdateFade()
    {
        image.SetAlpha(currentAlpha);
        // Turns the canvas off when the overlay is fully clear, so it draws nothing.
        canvas.enabled = image.color.a > 0 ? true : false;
    }

    public bool FadeIsInProgress()
    {
        // Stays true whenever the overlay is not fully clear, even when no fade is running.
        return fadeRunning || currentAlpha != 0f;
    }

    public bool FadedOut()
    {
        return currentAlpha == 1;
    }

    public bool FadedIn()
    {
        return currentAlpha == 0f;
    }
}
