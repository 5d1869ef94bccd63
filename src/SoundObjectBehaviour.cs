/*
 * Destroys its object once the AudioSource stops playing, except while a delayed start is pending.
 * PlayDelayed counts down scaled frame time and then calls Play, clearing the pending flag a frame
 * later.
 */
using System.Collections;
using UnityEngine;

public class SoundObjectBehaviour : MonoBehaviour
{
    private AudioSource mySource;
    private Coroutine delayRoutine;

    void Awake()
    {
        mySource = GetComponent<AudioSource>();
    }

    void Update()
    {
        // Destroy when no longer playing
        if (!mySource.isPlaying && delayRoutine == null)
        {
            Destroy(gameObject);
        }
    }

    public void PlayDelayed(float delay)
    {
        delayRoutine = StartCoroutine(PlayDelayedRoutine(delay));
    }

    IEnumerator PlayDelayedRoutine(float delay)
    {
        while (delay > 0f)
        {
            delay -= Time.deltaTime;
            yield return null;
        }

        mySource.Play();
        yield return null;
        delayRoutine = null;
    }
}
