/*
 * Abstract base for goals with a turn deadline. beforeTurnNumber stores the first turn that is too
 * late, and ByEndOfTurnNumber exposes the last allowed turn as one less. Expired and Early compare
 * ThisTurnNumber against that last turn. Subclasses call CheckCompletedEarly at the moment they
 * finish, so an early finish is latched. A goal fails once it has expired without the inherited
 * completion flag set. The deadline is always saved, and the early flag only outside the level
 * editor.
 */
using UnityEngine;
using Wizards.People;
using Wizards.SaveSystem;
using Wizards.LevelBuilding;

namespace Wizards
{
    public abstract class BeforeTurnGoal : ConfidenceGoal
    {
        protected int beforeTurnNumber;
        /// <summary>
        /// Latched by CheckCompletedEarly and never cleared in this class.
        /// </summary>
        protected bool irreversiblyCompletedEarly;

        public virtual bool CompletedEarly
        {
            get
            {
                return irreversiblyCompletedEarly;
            }
        }



        public override string progressString
        {
            get
            {
                return string.Format("it's turn {0}", Managers.Turn.turnsCompleted + 1);
            }
        }

        protected int ByEndOfTurnNumber
        {
            get
            {
                // The default beforeTurnNumber of 2 gives a last allowed turn of 1.
                return beforeTurnNumber - 1;
            }
            set
            {
                beforeTurnNumber = value + 1;
            }
        }

        protected int TurnsRemaining
        {
            get
            {
                // Example: a last allowed turn of 3 with 1 turn completed gives 2; once past the
                // deadline it stays at 0.
                return Mathf.Max(0, ByEndOfTurnNumber - Managers.Turn.turnsCompleted);
            }
        }

        public bool Expired
        {
            get
            {
                return Managers.Turn.ThisTurnNumber > ByEndOfTurnNumber;
            }
        }

        public bool Early
        {
            get
            {
                // On the last allowed turn itself, neither Early nor Expired holds.
                return Managers.Turn.ThisTurnNumber < ByEndOfTurnNumber;
            }
        }

        public BeforeTurnGoal() : base()
        {
            beforeTurnNumber = 2;
        }

        protected void CheckCompletedEarly()
        {
            if(Early)
            {
                irreversiblyCompletedEarly = true;
            }
        }

        public override bool IsObjectiveFailed()
        {
            return Expired && !irreversiblyCompleted;
        }

        public override bool LevelEditorUI()
        {
            bool updated = Dev.IntField("Before Turn", ref beforeTurnNumber, turnFieldWidth);
            if(updated)
            {
                // The lower bound of 2 keeps the last allowed turn at 1 or more.
                beforeTurnNumber = Mathf.Clamp(beforeTurnNumber, 2, 99);
            }
            return updated;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);
            _writer.WriteData(SaveName + "BeforeTurn", beforeTurnNumber);

            if(!Managers.Save.inLevelEditor)
            {
                _writer.WriteData(SaveName + "irreversiblyCompletedEarly", irreversiblyCompletedEarly);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);
            beforeTurnNumber = _data.GetIntValueOrDefault(SaveName + "BeforeTurn", 2);
            irreversiblyCompletedEarly = _data.GetBoolValueOrDefault(SaveName + "irreversiblyCompletedEarly", false);
        }
    }
}
