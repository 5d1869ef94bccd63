/*
 * Draws a pooled LineRenderer line at a fixed height, either between two points split into evenly
 * spaced segments or through a list of points, pulling the ends in when the caps are flat.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wizards.TileSprite
{
    [RequireComponent(typeof(LineRenderer))]
    public class LineSprite : MonoBehaviour, PoolableObject
    {
        public float height;
        public int segments;
        LineRenderer line;

        public PoolableObject createdFrom { get; set; }
        GameObject PoolableObject.gameObject { get => gameObject; }

        void Awake()
        {
            line = GetComponent<LineRenderer>();
        }

        public void ShowLineSprite(Vector3 _start, Vector3 _end)
        {
            _start.y = height;
            _end.y = height;

            // Shorten line by half-width
            if(line.numCapVertices == 1)
            {
                // With a single cap vertex the end is pulled back by half endWidth, e.g. 0.2 for
                // width 0.4; only the end moves in this overload.
                Vector3 toEnd = (_end - _start).normalized * line.endWidth / 2f;
                _end -= toEnd;
            }

            // Positions 0 to segments-1 sit at fractions i/segments and the last is set to _end
            // exactly; segments 4 gives 0, 0.25, 0.5, 0.75, then _end.
            line.positionCount = segments + 1;
            for(int i = 0; i < segments; i++)
            {
                float fraction = (float)i / (float)segments;
                line.SetPosition(i, Vector3.Lerp(_start, _end, fraction));
            }
            line.SetPosition(segments, _end);
        }

        public void ShowLineSprite(List<Vector3> _points)
        {
            // Fewer than two points leaves the renderer as it was.
            if(_points.Count < 2)
            {
                Dev.LogError("LineSprite", "Cannot call ShowLineSprite() with less than 2 points:", _points.Count);
                return;
            }

            line.positionCount = _points.Count;
            bool flat = line.numCapVertices == 1;
            for(int i = 0; i < _points.Count; i++)
            {
                Vector3 point = _points[i];
                point.y = height;
                
                // Shorten end points
                if(flat)
                    if(i == 0 || i == _points.Count - 1)
                    {
                        Vector3 otherPoint = i == 0 ? _points[i + 1] : _points[i - 1];
                        otherPoint.y = height;
                        // Each end point moves toward its neighbour by half endWidth, and
                        // MoveTowards stops at the neighbour rather than passing it.
                        point = Vector3.MoveTowards(point, otherPoint, line.endWidth / 2f);
                    }

                line.SetPosition(i, point);
            }
        }

        public void DisableObject() => gameObject.SetActive(false);
        public void EnableObject() => gameObject.SetActive(true);
    }
}
