/*
 * Holds the player's dialog speed choice as an index into speedConfigs, where the index one past
 * the last config means instant text. It exposes word and delay multipliers for the selected
 * speed, and these are 0 when the speed is instant. Keyboard controls step the speed up and down.
 * The index, auto-advance and minimize flags are saved as local options.
 */
using Wizards.SaveSystem;
using System.Collections.Generic;

namespace Wizards.Dialog.Speed
{
    public class DialogSpeedSettings : SaveOptionsBehaviour, ISaveableComponent
    {
        public override bool LocalOptions => true;

        public override string SaveName => "DialogSpeed";

        public List<SpeedConfig> speedConfigs;
        public int defaultSpeedIndex;
        private int selectedSpeedIndex;
        /// <summary>
        /// A 1-based view of selectedSpeedIndex. The setter clamps the index to 0 through
        /// speedConfigs.Count. With three configs, SelectedSpeed 1 to 3 picks a config and 4 means
        /// instant; setting 5 clamps back to index 3, and setting 0 clamps to index 0.
        /// </summary>
        public int SelectedSpeed
        {
            get => selectedSpeedIndex + 1;
            set
            {
                selectedSpeedIndex = value - 1;
                selectedSpeedIndex = UnityEngine.Mathf.Clamp(selectedSpeedIndex, 0, speedConfigs.Count);
            }
        }
        private bool autoAdvance;
        public bool AutoAdvance
        {
            // Always reads false while instant speed is selected, whatever was stored.
            get => !InstantDialogSpeed && autoAdvance;
            set => autoAdvance = value;
        }
        public bool InstantDialogSpeed => selectedSpeedIndex == speedConfigs.Count;
        /// <summary>
        /// Reading this at instant speed would index past the list. The multipliers below check
        /// InstantDialogSpeed first, so they never read it in that case.
        /// </summary>
        public SpeedConfig SelectedConfig => speedConfigs[selectedSpeedIndex];
        public float WordMultiplier => InstantDialogSpeed ? 0 : SelectedConfig.wordMultiplier;
        public float DelayMultiplier => InstantDialogSpeed ? 0 : SelectedConfig.delayMultiplier;

        public bool minimizeSettings;
        
        protected override void Awake()
        {
            base.Awake();
            selectedSpeedIndex = defaultSpeedIndex;
            AutoAdvance = false;
        }

        /// <summary>
        /// The increase control is checked first, so one frame changes the speed by at most one
        /// step. The change is logged only when clamping did not cancel it.
        /// </summary>
        private void Update()
        {
            int _previous = SelectedSpeed;

            if (Managers.Input.ControlDown("IncDialogSpeed"))
            {
                SelectedSpeed += 1;
            }
            else if (Managers.Input.ControlDown("DecDialogSpeed"))
            {
                SelectedSpeed -= 1;
            }

            if (SelectedSpeed != _previous)
            {
                UnityEngine.Debug.LogWarning($"New Dialog Speed ({SelectedSpeed}): {WordMultiplier}x word {DelayMultiplier}x delay");
            }
        }

        // save data
        public void SaveData(IDataBlockRecorder _writer)
        {
            _writer.WriteData("Speed", selectedSpeedIndex);
            // Writes the effective value, so false is saved while instant speed is selected.
            _writer.WriteData("AutoAdvance", AutoAdvance);
            _writer.WriteData("Minimize", minimizeSettings);
        }

        public void LoadData(DataBlock _data)
        {
            // The stored index is used as it is, without the clamp applied by SelectedSpeed.
            selectedSpeedIndex = _data.GetIntValueOrDefault("Speed", defaultSpeedIndex);
            AutoAdvance = _data.GetBoolValueOrDefault("AutoAdvance", false);
            minimizeSettings = _data.GetBoolValueOrDefault("Minimize", false);
        }

        public void FinishLoadingData()
        {
        }
    }

    [System.Serializable]
    public class SpeedConfig
    {
        public float wordMultiplier;
        public float delayMultiplier;

        /// <summary>
        /// A parameterless constructor with 1x multipliers.
        /// </summary>
        public SpeedConfig()
        {
            wordMultiplier = 1;
            delayMultiplier = 1;
        }

        public SpeedConfig(float _wordMultiplier, float _delayMultiplier)
        {
            wordMultiplier = _wordMultiplier;
            delayMultiplier = _delayMultiplier;
        }
    }
}
