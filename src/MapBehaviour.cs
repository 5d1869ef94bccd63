/*
 * Pans, zooms and clamps a UI map each frame, but only in map mode and only while the map manager
 * runs no zoom of its own. Zoom input sets a target, desiredZoom, either in fixed steps or
 * continuously. The scale then eases toward that target with a capped, accelerating rate, and
 * MaintainZoomPosition shifts the map so the point that was under the cursor when the zoom began
 * holds its place. Dragging or the pan stick then moves the map. After that the map is rescaled
 * and shifted against the bounding box, and the cursor positions are stored for the next frame's
 * drag and zoom deltas.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Wizards.Controls;

public class MapBehaviour : MonoBehaviour
{
   
    ///The bounding box that the map must always stay within!
    public RectTransform boundingBox;

    ///Keep a reference to the parent Canvas.
    public Canvas canvas;
    /// <summary>
    /// The container's rect size times the canvas scale factor gives the screen size that the
    /// clamping below compares against.
    /// </summary>
    public RectTransform container;
    /// <summary>
    /// The zoom is read from the x scale alone, so every write in this class sets x and y to the
    /// same value.
    /// </summary>
    float CurrentZoom { get { return transform.localScale.x; } }
    /// <summary>
    /// Caps every zoom target and each eased step; the bounds rescale in Update is not limited by
    /// it.
    /// </summary>
    public float maxManualZoomScale;
    public float buttonPanSpeed;
    public float zoomInStep = 2;
    public float zoomOutStep = 1.25f;
    public float fineZoomStep = 1.05f;
    public float continuousZoomRate = 3;
    /// <summary>
    /// -1 means there is no zoom target, and Update tests for exactly -1f.
    /// </summary>
    public float desiredZoom = -1;
    /// <summary>
    /// Turns the remaining zoom difference into a wanted rate per second, while zoomAcceleration
    /// limits how fast that rate may grow per second.
    /// </summary>
    public float zoomRateFactor = 100;
    public float zoomAcceleration = 100;
    public float detailsViewZoom;
    /// <summary>
    /// The signed rate used last frame. It is reset to zero when the direction changes or no target
    /// remains.
    /// </summary>
    public float zoomVelocityLastFrame;
    /// <summary>
    /// The cursor position relative to the map at the end of the last Update; the drag delta is
    /// measured from it.
    /// </summary>
    Vector3 mouseMapPositionLastUpdate;
    Vector3 fractionalMouseMapPositionLastUpdate;

    /// <summary>
    /// The screen cursor position at the last zoom input. The eased zoom keeps this point fixed
    /// even if the cursor moves afterwards.
    /// </summary>
    Vector2 zoomFocusPosition;
    Vector3 fractionalZoomPositionLastUpdate;
    RectTransform rectTra;

    bool dragging;

    private void Awake()
    {
        Dev.Log("RouteStages", "Awake");
    }

    void Start()
    {
        rectTra = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
        // Sets the starting zoom and position; x and y get the same scale because CurrentZoom
        // reads only x.
        transform.localScale = new Vector3(27.8f, 27.8f, 1f);
        transform.localPosition = new Vector3(535.0f, 422.0f, 0);
    }

    void Update()
    {
        Dev.Log("MapControls", "map update, mode is", Mode.mode);
        if (!Mode.Map())
            return;

        // While the map manager's own zoom is running, this Update leaves the transform alone.
        if (Managers.Map.zoomRunning)
            return;

        Dev.Log("MapControls", "is map");
        Vector2 screenSize = container.rect.size * canvas.scaleFactor;

        float currentZoom = CurrentZoom;

        // Holding Ctrl swaps both wheel steps for fineZoomStep.
        bool fineZoomDown = Keyboard.current != null && Keyboard.current.ctrlKey.IsPressed();
        // The wheel outranks the held zoom keys, and only one branch applies per frame. Example:
        // at zoom 10, one notch in gives 20 and one notch out gives 8 (10 / 1.25).
        if (Managers.Input.AxisValue("Zoom") > 0)
        {
            currentZoom *= fineZoomDown ? fineZoomStep : zoomInStep;
        }
        else if (Managers.Input.AxisValue("Zoom") < 0)
        {
            currentZoom /= fineZoomDown ? fineZoomStep : zoomOutStep;
        }
        else if (Managers.Input.ControlIsPressed("ZoomIn"))
        {
            // Held keys scale by 1 + rate * dt each frame, so at rate 3 and 60 fps the zoom grows
            // by about 5% a frame.
            currentZoom *= 1 + continuousZoomRate * Time.deltaTime;
        }
        else if (Managers.Input.ControlIsPressed("ZoomOut"))
        {
            currentZoom /= 1 + continuousZoomRate * Time.deltaTime;

        }
        // The new target is built from the actual scale, not from the old target, so wheel notches
        // made during an ease do not compound.
        if (currentZoom != CurrentZoom)
        {
            Dev.Log("MapControls", "AxisValue changed");
            desiredZoom = Mathf.Min(currentZoom, maxManualZoomScale);
            // The focus and its fractional position are captured here so that MaintainZoomPosition
            // can hold that point for the whole ease.
            zoomFocusPosition = Managers.Input.CursorPosition;
            fractionalZoomPositionLastUpdate = GetFractionalZoomPosition();
            Dev.Log("MapZoomCentering", "<color=red>Zoom changed</color");
            // Zooming out while in details mode leaves details mode and hands back to the map
            // manager's previous state.
            if (currentZoom < CurrentZoom)
            {
                if (Managers.Map.InDetailsMode())
                {
                    Managers.Map.detailsView = false;
                    Managers.Map.ZoomOutToPreviousState();
                }
            }
        }


        if (desiredZoom != -1f)
        {
            float zoomAmountRemaining = desiredZoom - CurrentZoom;
            if (Mathf.Abs(zoomAmountRemaining) > float.Epsilon)
            {
                // Example: target 20, current 10, dt 0.016, rate factor 100, acceleration 100 and
                // last velocity 0. The wanted step is 1000 but the velocity is only 1.6, so the
                // step is 1.6, the ratio is 1.0256 and the zoom becomes 10.256. The velocity then
                // grows by 1.6 each frame until it reaches the wanted rate.
                float step = zoomAmountRemaining * zoomRateFactor;
                float accel = zoomAcceleration;
                // When the direction changes, the stored velocity is dropped so the ease starts
                // again from rest.
                if (Mathf.Sign(step) != Mathf.Sign(zoomVelocityLastFrame))
                    zoomVelocityLastFrame = 0;
                accel = accel * Time.deltaTime * Mathf.Sign(step);
                float velocity = zoomVelocityLastFrame + accel;
                if (step > 0)
                    step = Mathf.Min(step, velocity);
                else
                    step = Mathf.Max(step, velocity);
                zoomVelocityLastFrame = step;
                float ratio = 1.0f + step * Time.deltaTime;
                float newZoom = CurrentZoom *ratio;
                

                // Clamping to the target keeps the step from overshooting it.
                if (Mathf.Sign(zoomAmountRemaining) > 0.0f)
                    newZoom = Mathf.Min(newZoom, desiredZoom);
                else
                    newZoom = Mathf.Max(newZoom, desiredZoom);

                newZoom = Mathf.Min(newZoom, maxManualZoomScale);
                transform.localScale = new Vector3(newZoom, newZoom, 1);

                // Runs after the scale change, so the focus point's fractional drift from that
                // change can be cancelled.
                MaintainZoomPosition();
            }
            else
            {
                // Once the zoom is within float.Epsilon of the target, the ease ends and the
                // target is cleared.
                zoomVelocityLastFrame = 0;
                desiredZoom = -1;
            }
            Dev.Log("MapZoomCentering", fractionalZoomPositionLastUpdate.ToString("F8"));
        }
        else
        {
            zoomVelocityLastFrame = 0;
        }


        //Keyboard zoom and pan keys
        if (Managers.Input.ControlDown("ExitMapDetailsView") && Managers.Map.detailsView)
        {
            Managers.Map.detailsView = false;
            Managers.Map.ZoomOutToPreviousState();
        }

        // When panning shares a control with selection, the click-priority manager decides whether
        // a press starts a drag; otherwise holding Pan drags directly.
        bool panningConflict = Managers.Input.CurrentControlConflictsWithSelect("Pan");

        if (panningConflict 
            && Managers.ClickPriority.Request(ClickPriority.mapPanningPriority)
            && Managers.Input.ControlIsPressed("Pan"))
        {
            dragging = true;
        }

        // In the shared-control case, the drag goes on while the click-priority manager reports
        // it. Either way, the map moves by the change in the cursor's position relative to the map
        // since last frame.
        if ((panningConflict && Managers.ClickPriority.GetDraggingState(ref dragging)) || (!panningConflict && Managers.Input.ControlIsPressed("Pan")))
        {
            Managers.ClickPriority.Request(ClickPriority.alreadyPanningPriority);
            transform.position += GetMouseMapPosition() - mouseMapPositionLastUpdate;
            Managers.Cursor.Set(CursorManager.CursorType.pan);
        }
        else
        {
            var tmp = Managers.Input.PanStickVector;
            if (tmp.magnitude > 0)
            {
                // The map moves opposite to the stick, at buttonPanSpeed per second.
                transform.position -= (Vector3)Managers.Input.PanStickVector * buttonPanSpeed * Time.deltaTime;
            }
        }

        /// Keep the display within bounds                                   

        //First figure out if the entire map is visible within the boundingBox on either axis.
        //If it is, don't let it go outside - otherwise let it go outside to that extent.

        float xScale = (boundingBox.RealWidth() / screenSize.x);
        // The ratios of the bounding box's size to the screen; a ratio below 1 on an axis means
        // the whole box fits on that axis.
        float yScale = boundingBox.RealHeight() / screenSize.y;
        float minScale = Mathf.Max(yScale, xScale);

        // When the box fits on both axes, the scale is divided by the larger ratio and any zoom
        // ease is cancelled.
        if (minScale < 1)
        {
            transform.localScale /= minScale;
            desiredZoom = -1;
            zoomVelocityLastFrame = 0;
        }

        // The edges are in screen units measured from zero, so a positive left buffer means a gap
        // between the screen's left edge and the box.
        float halfBoundingBoxWidth = boundingBox.RealWidth() / 2.0f;
        float leftBoxEdge = boundingBox.position.x - halfBoundingBoxWidth;
        float rightBoxEdge = boundingBox.position.x + halfBoundingBoxWidth;
        float inwardsLeftBuffer = leftBoxEdge - 0;
        float inwardsRightBuffer = screenSize.x - rightBoxEdge;

        // If the box fits on this axis it is centred. Otherwise a gap on one side is closed by
        // moving the map toward that side, checking left before right. The same is done for the
        // vertical axis below.
        if (xScale < 1)
        {
            transform.SetX(screenSize.x / 2);

        }
        else if (inwardsLeftBuffer > 0)
        {
            transform.MoveX(-inwardsLeftBuffer);
        }
        else if (inwardsRightBuffer > 0)
        {
            transform.MoveX(inwardsRightBuffer);
        }


        float halfBoundingBoxHeight = boundingBox.RealHeight() / 2.0f;
        float bottomBoxEdge = boundingBox.position.y - halfBoundingBoxHeight;
        float topBoxEdge = boundingBox.position.y + halfBoundingBoxHeight;
        float inwardsBottomBuffer = bottomBoxEdge - 0;
        float inwardsTopBuffer = screenSize.y - topBoxEdge;


        if (yScale < 1)
        {
            transform.SetY(screenSize.y / 2);
        }
        else if (inwardsBottomBuffer > 0)
        {
            transform.MoveY(-inwardsBottomBuffer);
        }
        else if (inwardsTopBuffer > 0)
        {
            transform.MoveY(inwardsTopBuffer);
        }

        // These are stored after every move this frame, so next frame's drag delta leaves out this
        // frame's zoom and clamping.
        mouseMapPositionLastUpdate = GetMouseMapPosition();
        fractionalMouseMapPositionLastUpdate = GetFractionalMouseMapPosition();
        fractionalZoomPositionLastUpdate = GetFractionalZoomPosition();
    }

    /// <summary>
    /// Moves the map by the change in the cursor's fractional position over the map since the last
    /// Update, scaled to canvas units by the rect's canvas width and height.
    /// </summary>
    void MaintainFractionalMouseMapPosition()
    {

        Vector3 delta = GetFractionalMouseMapPosition() - fractionalMouseMapPositionLastUpdate;
        transform.MoveX(delta.x * rectTra.CanvasWidth(canvas));
        transform.MoveY(delta.y * rectTra.CanvasHeight(canvas));
    }

    /// <summary>
    /// Works the same way for the zoom focus: the change in the focus point's fractional position
    /// is scaled by the map's canvas size and applied as a move.
    /// </summary>
    void MaintainZoomPosition()
    {
        Vector3 delta = GetFractionalZoomPosition() - fractionalZoomPositionLastUpdate;
        transform.MoveX(delta.x * rectTra.CanvasWidth(canvas));
        transform.MoveY(delta.y * rectTra.CanvasHeight(canvas));
    }

    Vector3 GetFractionalMouseMapPosition()
    {
        return rectTra.GetFractionalPosition((Vector2)Managers.Input.CursorPosition);
    }

    Vector3 GetFractionalZoomPosition()
    {
        return rectTra.GetFractionalPosition(zoomFocusPosition);
    }

    Vector3 GetMouseMapPosition()
    {
        return rectTra.GetRelativePosition((Vector2)Managers.Input.CursorPosition);
    }
}
