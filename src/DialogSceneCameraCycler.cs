/*
 * Steps the main camera through a ring of anchors each time its tag arrives. Start records the
 * camera's current pose as an extra anchor in slot 0, ahead of the configured ones, so the cycle
 * can come back to the starting view. Each trigger advances the index, cancels any move still
 * running and starts a coroutine. The coroutine blends position, rotation and FOV over moveTime
 * along moveCurve, and the conversation stays paused until the camera lands.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogSceneCameraCycler : TagHandler
{
    public List<DialogSceneCameraAnchor> cameraPositions;
    /// <summary>
    /// Indexes allCameraPositions, where 0 is the recorded start pose. Starting from 0 with two
    /// configured anchors, triggers visit 1, 2, 0, 1 and so on.
    /// </summary>
    public int index;
    
    public float moveTime;
    public AnimationCurve moveCurve;

    Coroutine running;

    List<DialogSceneCameraAnchor> allCameraPositions;

    protected override void Start()
    {
        base.Start();

        // Setup
        allCameraPositions = new List<DialogSceneCameraAnchor>(cameraPositions.Count + 1);
        // Built at Start, so the anchor captures the camera exactly as the scene has placed it at
        // that moment.
        DialogSceneCameraAnchor initial = new GameObject("Initial Camera Position").AddComponent<DialogSceneCameraAnchor>();
        initial.transform.position = Camera.main.transform.position;
        initial.transform.rotation = Camera.main.transform.rotation;
        initial.fov = Camera.main.fieldOfView;
        allCameraPositions.Add(initial);

        foreach (var item in cameraPositions)
        {
            allCameraPositions.Add(item);
        }
    }

    protected override void TriggerChange()
    {
        this.index = (this.index + 1) % allCameraPositions.Count;

        // Cancelling the old move makes the new blend start from wherever the camera stopped
        // mid-move, because the routine reads its start pose when it begins.
        if (running != null) StopCoroutine(running);
        running = StartCoroutine(MoveCameraRoutine(allCameraPositions[index]));
    }

    IEnumerator MoveCameraRoutine(DialogSceneCameraAnchor _goal)
    {
        CameraComponent _camera = CameraComponent.FromCamera(Camera.main);

        Vector3 _startPos = _camera.transform.position;
        Quaternion _startRot = _camera.transform.rotation;
        float _startFOV = _camera.FOV;

        Managers.Conversation.paused = true;

        // With moveTime of 0 or less the loop never runs, and the camera snaps straight to the
        // goal.
        for (float timer = 0; timer < moveTime; timer += Time.deltaTime)
        {
            float fraction = moveCurve.Evaluate(timer / moveTime);

            _camera.DialogSetPosition(
                Vector3.Lerp(_startPos, _goal.transform.position, fraction),
                Quaternion.Slerp(_startRot, _goal.transform.rotation, fraction));

            _camera.FOV = Mathf.Lerp(_startFOV, _goal.fov, fraction);

            yield return null;
        }

        // The loop exits once timer passes moveTime, usually before the curve reaches 1, so the
        // exact goal pose is set here.
        _camera.DialogSetPosition(_goal.transform.position, _goal.transform.rotation);

        _camera.FOV = _goal.fov;

        Managers.Conversation.paused = false;
    }
}
