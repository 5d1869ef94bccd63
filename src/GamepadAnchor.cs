/*
 * Abstract base for UI points that the gamepad's virtual cursor can snap to. Enabled anchors
 * register in Lists.GamepadAnchors, and NearestCursor scans the visible ones for the smallest
 * cursor distance. Each frame, the anchor that the virtual cursor reports as nearest shows a
 * gamepad binding icon and all others hide theirs. Subclasses supply the rect through
 * AssignRectTransform, which Awake calls before building the MouseOverCheck that depends on it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Wizards.UI;

public abstract class GamepadAnchor : MonoBehaviour
{
    /// <summary>
    /// A negative value means no limit; otherwise anchors farther than this report float.MaxValue.
    /// </summary>
    public float maxDistance = -1f;
    public string bindingOverride = "";
    protected RectTransform myRectTra;
    protected Image icon;
    protected MouseOverCheck mouseOver;
    protected CanvasGroup canvasGroup;
    protected abstract void AssignRectTransform();

    public static GamepadAnchor NearestCursor()
    {
        // Don't move the gamepad cursor during drag & drops, 
        // but do allow it to warp to the object being dragged when the drag starts
        if(Managers.ClickPriority.CurrentlyDraggingSomething())
        {
            return null;
        }
        GamepadAnchor _nearestAnchor = null;
        var _nearestDistance = float.MaxValue;
        foreach(var _anchor in Lists.GamepadAnchors.Where(a => a.IsVisible()))
        {    
            var _dist = _anchor.CursorDistance();
            // The strict comparison against a start of float.MaxValue means anchors that are out
            // of range never win, so with maxDistance 100 and only a distance of 150 the result is
            // null.
            if( _dist < _nearestDistance)
            {
                _nearestAnchor = _anchor;
                _nearestDistance = _dist;
            }
        }
        return _nearestAnchor;
    }


    protected virtual void Awake()
    {
        icon = GetComponent<Image>();
        AssignRectTransform();
        mouseOver = new MouseOverCheck(myRectTra);
        canvasGroup = GetComponentInParent<CanvasGroup>();
    }

    protected virtual void Update()
    {
        if(this == Managers.VirtualCursor.NearestAnchor)
        {
            if(string.IsNullOrEmpty(bindingOverride))
            {
                icon.sprite = Managers.Input.GetBindingSprite("MenuSelect", Wizards.Controls.InputManager.Device.Gamepad);
            }
            else
            {
                icon.sprite = Managers.Input.GetBindingSprite(bindingOverride, Wizards.Controls.InputManager.Device.Gamepad);
            }
            icon.enabled = true;
        }
        else
        {
            icon.enabled = false;
        }
    }

    public virtual bool IsVisible()
    {
        // With no parent CanvasGroup the anchor counts as visible; with one, it needs alpha of at
        // least 0.8 and must be interactable.
        bool isVis = canvasGroup == null || (canvasGroup.alpha >= 0.8f && canvasGroup.interactable);
        return 
            gameObject.activeInHierarchy && 
            isVis;
    }

    public float CursorDistance()
    {
        var _dist = mouseOver.Distance();
        if(maxDistance >= 0f && _dist > maxDistance)
        {
            return float.MaxValue;
        }
        return _dist;
    }

    // Warps the cursor directly above this object
    public void JumpToAnchor()
    {
        if(Managers.Input.GamepadMode)
        {
            // TransformPoint(Vector3.zero) gives the world position of the rect's pivot.
            Managers.VirtualCursor.WarpTo(GetComponent<RectTransform>().TransformPoint(Vector3.zero));
        }
    }

    private void OnEnable()
    {
        Lists.GamepadAnchors.Add(this);
        // The icon starts hidden until Update finds this anchor is the nearest; it was assigned in
        // Awake, which runs before OnEnable on an active object.
        icon.enabled = false;        
    }

    private void OnDisable()
    {
        Lists.GamepadAnchors.Remove(this);
    }
}
