/*
 * Draws a LineRenderer beam that follows its targets and fades out over secondsToFadeOut seconds
 * after it is enabled. Callers set the endpoints with SetTargets or SetTargetAndEndPosition. Each
 * frame, Update computes a fade factor, scales the width and material alpha by it, then re-places
 * the points through UpdatePosition. EnableObject resets the timer, and once the timer reaches
 * secondsToFadeOut the beam is handed to Dev.PoolIfPossible.
 */
using UnityEngine;
namespace Wizards.Effects
{
    public class BeamEffect : MonoBehaviour, PoolableObject
    {
        public float secondsToFadeOut;
        float secondsSinceCreation;
        public bool fadeWidth;
        public bool fadeAlpha = true;
        float initialStartAlpha;
        float initialEndAlpha;
        float initialStartWidth;
        float initialEndWidth;
        Transform startTarget;
        Transform endTarget;
        Vector3 startOffset;
        Vector3 endOffset;

        public LineRenderer myBeam { get; private set; }
        public PoolableObject createdFrom { get; set; }
        void Awake()
        {
            // The original widths are cached once so that each frame scales from them rather than
            // from the already faded width.
            myBeam = GetComponent<LineRenderer>();
            initialStartAlpha = myBeam.startColor.a;
            initialEndAlpha = myBeam.endColor.a;
            initialStartWidth = myBeam.startWidth;
            initialEndWidth = myBeam.endWidth;
            startTarget = null;
            endTarget = null;
            startOffset = Vector3.zero;
            endOffset = Vector3.zero;
        }
        public void DisableObject()
        {
            gameObject.SetActive(false);
        }

        public void EnableObject()
        {
            gameObject.SetActive(true);
            secondsSinceCreation = 0;
        }

        public void SetTargetAndEndPosition(Transform _startTarget, Vector3 _startOffset, Vector3 _end)
        {
            startTarget = _startTarget;
            startOffset = _startOffset;
            endTarget = null;
            endOffset = Vector3.zero;
            // Only the last point is fixed here. The first point follows startTarget and is moved
            // each frame by UpdatePosition.
            myBeam.SetPosition(myBeam.positionCount - 1, _end);
        }

        public void SetTargets(Transform _startTarget, Transform _endTarget, Vector3 _startOffset, Vector3 _endOffset)
        {
            startTarget = _startTarget;
            endTarget = _endTarget;
            startOffset = _startOffset;
            endOffset = _endOffset;
            UpdatePosition();
        }
        private void UpdatePosition()
        {
            if (startTarget != null)
            {
                myBeam.SetPosition(0, startTarget.transform.position + startOffset);
            }
            if (endTarget != null)
            {
                myBeam.SetPosition(myBeam.positionCount - 1, endTarget.transform.position + endOffset);
            }
            // Interior points are spaced evenly on the straight line between the ends. With 5
            // points, point 2 sits at 2/4 = 0.5.
            for (int i = 1; i < myBeam.positionCount - 1; i++)
            {
                myBeam.SetPosition(i, Vector3.Lerp(myBeam.GetPosition(0), myBeam.GetPosition(myBeam.positionCount - 1), (float)i / (float)(myBeam.positionCount - 1)));
            }
        }
        public void SetTargets(Transform _startTarget, Transform _endTarget)
        {
            SetTargets(_startTarget, _endTarget, Vector3.zero, Vector3.zero);
        }
        void Update()
        {
            secondsSinceCreation += Time.deltaTime;

            // The reversed bounds give 1 at creation and 0 at secondsToFadeOut, clamped to that
            // range. With 2 seconds and 0.5 elapsed, the result is 0.75.
            float alpha = Mathf.InverseLerp(secondsToFadeOut, 0, secondsSinceCreation);
            Dev.Log("BeamFade", "alpha", alpha.ToString());
            if (fadeWidth)
            {
                myBeam.startWidth = alpha * initialStartWidth;
                myBeam.endWidth = alpha * initialEndWidth;

            }
            if (fadeAlpha)
            {
                myBeam.materials[0].color = myBeam.materials[0].color.WithChangedAlpha(alpha);
            }
            UpdatePosition();
            Dev.Log("BeamFade", "beam alpha measured", myBeam.startColor.a.ToString());
            // Past this time alpha stays at 0, so the beam is already invisible when it is pooled.
            if (secondsSinceCreation >= secondsToFadeOut)
            {
                Dev.PoolIfPossible(this);
            }
        }
    }
}
