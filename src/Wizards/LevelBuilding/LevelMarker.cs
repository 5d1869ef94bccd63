/*
 * Marks a point in a level as either the next-level spot or the level origin, so other code can
 * look up where it is and which way it points under a given parent. Each frame it also turns the
 * marker's text label to match the camera's rotation. It saves and restores the marker kind
 * through the save system's data blocks. The static lookups return the first child marker of the
 * requested kind that GetComponentsInChildren finds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Wizards.SaveSystem;

namespace Wizards.LevelBuilding
{
    public class LevelMarker : PrefabSaveBehaviour
    {
        public enum MarkerTypes { NextLevel, LevelOrigin};

        public MarkerTypes type = MarkerTypes.NextLevel;

        Transform textTransform;

        /// <summary>
        /// Returns the position of the first marker of _type found in _parent's hierarchy, which
        /// includes _parent itself. With no match it returns Dev.nullVector, so callers can compare
        /// against that value to detect a missing marker.
        /// </summary>
        static public Vector3 GetMarkerPosition(Transform _parent, MarkerTypes _type)
        {
            LevelMarker[] markers = _parent.GetComponentsInChildren<LevelMarker>();
            for (int i = 0; i < markers.Length; i++)
            {
                LevelMarker m = markers[i];
                if (m.type == _type)
                {
                    return m.transform.position;
                }
            }
            return Dev.nullVector;
        }

        /// <summary>
        /// Uses the same search as GetMarkerPosition, but with no match it returns
        /// Quaternion.identity, so a missing marker can't be told apart from an unrotated one.
        /// </summary>
        static public Quaternion GetMarkerRotation(Transform _parent, MarkerTypes _type)
        {
            LevelMarker[] markers = _parent.GetComponentsInChildren<LevelMarker>();
            for (int i = 0; i < markers.Length; i++)
            {
                LevelMarker m = markers[i];
                if (m.type == _type)
                {
                    return m.transform.rotation;
                }
            }
            return Quaternion.identity;
        }

        void Awake()
        {
            base.Awake();
            // Awake expects a TextMeshPro somewhere under the marker; without one,
            // GetComponentInChildren returns null and reading .transform throws.
            textTransform = GetComponentInChildren<TextMeshPro>().transform;
        }

        private void LateUpdate()
        {
            // Copying the camera's rotation in LateUpdate, after movement for the frame has run,
            // keeps the label facing the same way as the view.
            textTransform.rotation = Managers.Camera.camera.transform.rotation;
        }

        /// <summary>
        /// Disables renderers and colliders across the hierarchy and turns off this component,
        /// which also stops the label rotation in LateUpdate. The GameObject itself stays active.
        /// </summary>
        public void HideMarker()
        {
            System.Array.ForEach(GetComponentsInChildren<Renderer>(), r => r.enabled = false);
            System.Array.ForEach(GetComponentsInChildren<Collider>(), c => c.enabled = false);
            this.enabled = false;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData("markerType", type);
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            // Reads the kind as a nullable enum, so a missing or unreadable key can be told apart
            // from a stored NextLevel.
            var maybeName = _data.GetNullableEnumValue<MarkerTypes>("markerType");
            if(maybeName != null)
            {
                type = maybeName.Value;
                return;
            }
            Dev.LogError("LevelMarker", "Unable to load markerType, using default");
            type = MarkerTypes.NextLevel;
        }
    }
}
