/*
 * A security door variant that extends a floor across a gap when opened. Activation is refused,
 * with a fail sound and a "Blocking Gangway" annotation, while any active object occupies one of
 * its floor tiles. Opening from closed also breaks windows along two parallel lines running three
 * units forward, after a short delay. The same lines are cleared immediately whenever an
 * AfterArtFinisher message arrives while the gangway is open. The floor object and the animator's
 * "opened" bool are kept in step with the opened state on state updates, art swaps and loading.
 */
using System.Linq;

namespace Wizards.Interactive
{
    public class Gangway : SecurityDoor
    {
        public UnityEngine.GameObject floor;
        public UnityEngine.Vector3Int[] floorPositions;
        public UnityEngine.AudioClip failSound;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Subscribed only while enabled. OnDisable removes the same handler, so a disabled
            // gangway ignores the message.
            Managers.Message.StartListening("AfterArtFinisher", OnAfterArtFinisher);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Managers.Message.StopListening("AfterArtFinisher", OnAfterArtFinisher);
        }

        private void OnAfterArtFinisher()
        {
            if (opened)
            {
                // Three units along the gangway's forward direction mark the end of each window
                // search line.
                var _forwards = transform.forward * 3;

                var _windows1 = Dev.FindWindowsBetween(transform.position, transform.position + _forwards);

                foreach (var w in _windows1)
                {
                    w.BreakImmediate(true);
                }

                // The second line starts one unit along transform.right from the first and runs
                // parallel to it.
                UnityEngine.Vector3 _windowCastPoint2 = transform.position + transform.right;
                var _windows2 = Dev.FindWindowsBetween(_windowCastPoint2, _windowCastPoint2 + _forwards);

                foreach (var w in _windows2)
                {
                    w.BreakImmediate(true);
                }
            }
        }

        public override void Activate()
        {
            // Check to see if anything is blocking the gangway before we can activate it

            ActiveObject _blockingObject = GetFloorPositions()
                .Select(p => Dev.ListMemberAtPosition(p, Lists.ActiveObjects))
                .ExcludeNull()
                .FirstOrDefault();

            if (_blockingObject != null)
            {
                Managers.Sound.PlaySound(failSound, transform.position, SoundType.Gameplay);
                Managers.UI.ShowAnnotation(_blockingObject, "Blocking Gangway", Managers.StatusItems["None"], Sentiment.negative, false);
            }
            else
            {
                // Checked before base.Activate, so windows break only when the gangway goes from
                // closed to open.
                if (opened == false)
                {
                    StartCoroutine(BreakWindowRoutine());
                }

                base.Activate();

                // Uses opened as it stands after base.Activate has run.
                AnimToggle("opened", opened);
            }
        }

        public System.Collections.Generic.IEnumerable<GridPosition> GetFloorPositions()
        {
            // floorPositions are local offsets. Each one is converted through the gangway's
            // transform into a world point and then into a grid position.
            return floorPositions.Select(p => transform.TransformPoint(p).AsGridPosition());
        }

        System.Collections.IEnumerator BreakWindowRoutine()
        {
            // Holds the turn for 0.2 seconds, which covers the 0.15 second wait before the windows
            // break.
            Managers.Turn.UnitIsActingFor(0.2f);
            yield return new UnityEngine.WaitForSeconds(0.15f);

            var _forwards = transform.forward * 3;

            Dev.BreakWindowsBetweenGroundPositions(transform.position, transform.position + _forwards);

            UnityEngine.Vector3 _windowCastPoint2 = transform.position + transform.right;
            Dev.BreakWindowsBetweenGroundPositions(_windowCastPoint2, _windowCastPoint2 + _forwards);
        }

        protected void AnimToggle(string _name, bool _value)
        {
            if (doorAnimator == null)
            {
                doorAnimator = GetComponentInChildren<UnityEngine.Animator>();
            }

            if (doorAnimator != null)
            {
                // Keeps the animator's state when the object is disabled, so the opened pose is
                // not reset.
                doorAnimator.keepAnimatorControllerStateOnDisable = true;
                doorAnimator.SetBool(_name, _value);
            }
        }

        public override void OnArtInstatiated()
        {
            // Drops the cached animator so AnimToggle looks it up again among the children, then
            // reapplies the current opened state.
            doorAnimator = null;
            AnimToggle("opened", opened);
        }

        protected override void UpdateDoorState()
        {
            // The floor is active exactly when the gangway is opened.
            floor.SetActive(opened);
            base.UpdateDoorState();
        }

        public void EnableFloorForRoomGeneration(bool _forceOn)
        {
            if (_forceOn)
            {
                // Room generation can force the floor on even while the gangway is closed.
                floor.SetActive(true);
            }
            else
            {
                floor.SetActive(opened);
            }
        }

        public override void FinishLoadingData()
        {
            base.FinishLoadingData();

            AnimToggle("opened", opened);
        }
    }
}
