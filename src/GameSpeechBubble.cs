/*
 * Positions a speech bubble on screen every LateUpdate, following a Person while one is set. The
 * last tracked world position is remembered, so if the person becomes null the bubble stays where
 * they were; with neither, it sits at screen centre. The side of the screen picks the pivot, the
 * stalk and a horizontal nudge. When the bubble finishes, it runs a custom action if one was
 * given, and otherwise notifies the speech manager.
 */
using UnityEngine;
using TMPro;
using Wizards.People;
using System;

public class GameSpeechBubble : SpeechBubble 
{
    public GameObject leftStalk;
    public GameObject rightStalk;
    public float horizontalOffset = 10f;
    private RectTransform rect;

    private Person person;
    /// <summary>
    /// Lifts the anchor 1.1 world units above the person's position so the bubble sits over their
    /// head.
    /// </summary>
    private static Vector3 floatOffset = Vector3.up * 1.1f;

    /// <summary>
    /// Nullable so that "never tracked anyone" differs from a remembered spot; SetCentered clears
    /// it to force centring.
    /// </summary>
    private Vector3? lastWorldPosition;

    private Action completeAction;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
        ApplyAlignment();
    }

    protected override void ApplyAlignment()
    {
        base.ApplyAlignment();
        if(alignment == BubbleAlignment.Left)
        {
            // A bottom-left pivot makes the bubble grow rightward from the anchor; the right case
            // mirrors this, and the centre case uses the middle with no stalk.
            rect.pivot = new Vector2(0,0);
            leftStalk.SetActive(true);
            rightStalk.SetActive(false);
        }
        else if(alignment == BubbleAlignment.Right)
        {
            rect.pivot = new Vector2(1,0);
            leftStalk.SetActive(false);
            rightStalk.SetActive(true);
        }
        else if(alignment == BubbleAlignment.Center)
        {
            rect.pivot = new Vector2(.5f, .5f);
            leftStalk.SetActive(false);
            rightStalk.SetActive(false);
        }
    }

    protected override void OnComplete(bool _skipped)
    {
        if(completeAction != null)
        {
            completeAction();
        }
        else
        {
            Managers.Speech.SpeechBubbleDone();
        }
    }

    /// <summary>
    /// Runs in LateUpdate so it reads the person's position after this frame's movement.
    /// </summary>
    void LateUpdate()
    {
        if(person != null)
        {
            lastWorldPosition = person.transform.position;
            SetScreenPosition(PersonScreenPosition);
        }
        else if(lastWorldPosition.HasValue)
        {
            SetScreenPosition(LastScreenPosition);
        }
        else
        {
            SetCenteredScreenPosition();
        }
    }

    public void SetPerson(Person _person)
    {
        this.person = _person;
        // The bubble's text and shadow take the class signature colour; the remembered position is
        // refreshed on the next LateUpdate.
        classSO = _person.classSO;
        text.color = _person.classSO.signatureColour;
        if(dropShadow != null)
        {
            dropShadow.color = _person.classSO.signatureColour;
        }
    }

    public void SetCentered(Color _color)
    {
        person = null;
        lastWorldPosition = null;
        text.color = _color;
        if(dropShadow != null)
        {
            dropShadow.color = _color;
        }
    }

    public void SetCentered()
    {
        SetCentered(Color.white);
    }

    public void SetOnComplete(Action _completeAction)
    {
        completeAction = _completeAction;
    }

    private Vector3 PersonScreenPosition
    {
        get
        {
            return Managers.Camera.camera.WorldToScreenPoint(person.transform.position + floatOffset);
        }
    }

    private Vector3 LastScreenPosition
    {
        get
        {
            if(lastWorldPosition == null)
            {
                return Dev.nullVector;
            }
            return Managers.Camera.camera.WorldToScreenPoint(lastWorldPosition.Value + floatOffset);
        }
    }

    public void SetScreenPosition(Vector3 _pos)
    {
        // Move us horizontally to keep within the screen
        var destination = _pos + GetHorizontalOffset();

        // The offset is taken from the alignment before this call changes it, so when the side
        // flips the bubble settles on the next frame. For example, with a 1920-wide screen, x 1200
        // is past 960, so the alignment becomes Right.
        if(destination != rect.transform.position)
        {
            if(_pos.x > (Screen.width/2f))
            {
                alignment = BubbleAlignment.Right;
            }
            else
            {
                alignment = BubbleAlignment.Left;
            }
            ApplyAlignment();
            rect.position = destination;
        }
    }

    private void SetCenteredScreenPosition()
    {
        alignment = BubbleAlignment.Center;
        ApplyAlignment();
        rect.position = new Vector3(Screen.width/2f, Screen.height/2f, 0f);
    }

    /// <summary>
    /// Nudges the bubble away from its anchor in the direction it extends, and adds nothing when
    /// centred.
    /// </summary>
    private Vector3 GetHorizontalOffset()
    {
        if(alignment == BubbleAlignment.Left)
        {
            return new Vector3(horizontalOffset, 0, 0);
        }
        else if(alignment == BubbleAlignment.Right)
        {
            return new Vector3(-horizontalOffset, 0, 0);
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Left empty and does not call the base version, so position and alignment are handled only by
    /// the code above.
    /// </summary>
    protected override void UpdateLayout()
    {
        
    }
}
