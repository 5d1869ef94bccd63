/*
 * An Enemy that, once launched, flies a direct path to a grid position and enters gameplay
 * mid-turn when it arrives. ReturnToOwner later flies it back to its owner, or straight up if the
 * owner is gone, and then destroys it. SetDroneLaserSightTarget picks which of two laser sights it
 * reports, based on the target's type. Save and load keep actionComplete and the owner's instance
 * ID, which is turned back into a Person in FinishLoadingData.
 */
using UnityEngine;
using Wizards.Effects;
using Wizards.Interactive;
using Wizards.SaveSystem;

namespace Wizards.People
{
    public class Drone : Enemy
    {
        private Person owner;
        /// <summary>
        /// Set by ReturnToOwner so that the arrival check in Update does not enter gameplay again
        /// when the return flight ends.
        /// </summary>
        private bool actionComplete;
        public LaserSightEffect hackLaser;
        private LaserSightEffect selectedLaser;
        /// <summary>
        /// Stays null until SetDroneLaserSightTarget is called with an Intel or Turret target.
        /// </summary>
        public override LaserSightEffect myLaserSight => selectedLaser;

        public override bool AICanTarget => false;


        public void Launch(GridPosition _destination, Person _owner)
        {
            owner = _owner;

            ForceCustomPath(ListPath.CreateDirectPath(transform.position, _destination.AsVector3()));
        }

        public void ReturnToOwner(float _delay)
        {
            actionComplete = true;
            StartCoroutine(ReturnRoutine(_delay));
        }

        private System.Collections.IEnumerator ReturnRoutine(float _delay)
        {
            Managers.Turn.UnitIsActingFor(_delay);
            yield return new WaitForSeconds(_delay);

            if (owner != null && owner.Alive())
            {
                ForceCustomPath(ListPath.CreateDirectPath(transform.position, owner.transform.position));
            }
            else
            {
                // With no living owner, the drone flies five units straight up instead.
                ForceCustomPath(ListPath.CreateDirectPath(transform.position, transform.position + Vector3.up * 5f));
            }

            // Signals each frame that a unit is acting until the path is finished; only then is
            // the drone deactivated and destroyed.
            while (!arrived)
            {
                Managers.Turn.UnitIsActingSignal();
                yield return null;
            }

            gameObject.SetActive(false);
            Destroy(gameObject);
        }

        // Person overrides
        protected override void Update()
        {
            base.Update();

            // On reaching its launch destination, the drone enters gameplay once. Clearing arrived
            // stops this from repeating next frame, and actionComplete excludes the return flight.
            if (arrived && !actionComplete)
            {
                EnterGameplayMidTurn();
                arrived = false;
            }
            // A dead drone is removed only once the turn manager reports that no unit is acting.
            if (!Alive() && !Managers.Turn.GetUnitIsActing())
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }
        
        public void SetDroneLaserSightTarget(SaveableGameplayObject _targetObject)
        {
            // Intel targets use the inherited laser sight and turn the hack laser off, and turrets
            // do the reverse. Any other target leaves selectedLaser unchanged.
            if (_targetObject is Intel)
            {
                selectedLaser = base.myLaserSight;
                hackLaser.enabled = false;
                SetLaserSightTarget(_targetObject.transform.position);
            }
            else if (_targetObject is Turret)
            {
                selectedLaser = hackLaser;
                base.myLaserSight.enabled = false;
                SetLaserSightTarget(_targetObject.transform.position);
            }
        }
        
        public override void SaveData(IDataBlockRecorder writer)
        {
            base.SaveData(writer);
            
            writer.WriteComment("Drone");
            writer.WriteData("actionComplete", actionComplete);
            // The ownerID key is written only when an owner exists, so LoadData falls back to -1.
            if (owner != null)
            {
                writer.WriteData("ownerID", owner.InstanceID);
            }
        }
        
        /// <summary>
        /// Holds the loaded owner ID until FinishLoadingData turns it back into a Person.
        /// </summary>
        private int _ownerID = -1;
        public override void LoadData(DataBlock data)
        {
            base.LoadData(data);

            actionComplete = data.GetBoolValueOrDefault("actionComplete");
            _ownerID = data.GetIntValueOrDefault("ownerID", -1);
        }

        public override void FinishLoadingData()
        {
            base.FinishLoadingData();
            owner = Lists.GetPersonByInstanceID(_ownerID);
            
            // A drone that was saved dead is removed as soon as loading finishes.
            if (!Alive())
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }
    }
}
