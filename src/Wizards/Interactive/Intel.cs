/*
 * A collectible that hides its model and fire effect once used and may cost the user health. The
 * model is looked up through the PlaceholderTile's intel transforms each time it is needed. Saving
 * writes the model's world position and rotation. Loading restores them for unused intel, or keeps
 * the model hidden if the intel was used. Intel marked hardModeOnly removes itself outside the
 * level editor when the extra-mana option is off.
 */
using Wizards.LevelBuilding;
using Wizards.SaveSystem;
using Wizards.People;
using System.Linq;

namespace Wizards.Interactive
{
    public class Intel : Interactible
    {
        UnityEngine.Transform model;
        public int healthCost;
        public UnityEngine.GameObject fire;
        public bool hardModeOnly;

        void FindModel()
        {
            System.Collections.Generic.List<UnityEngine.Transform> _models = GetComponent<PlaceholderTile>().GetIntelTransforms(false);
            // Takes the first intel transform, or null when the list is empty.
            model = _models.FirstOrDefault();
            fire = GetComponentInChildren<Effects.ContinuousParticleEffect>()?.gameObject;
        }

        public override void UsedBy(Person person)
        {
            base.UsedBy(person);
            Dev.Log("DogIntel", "intel usedby");
            if (used)
            {
                // Refreshes model and fire before hiding them, and only when base.UsedBy has set
                // used.
                FindModel();
                SetVisibility(false);

                Dev.Log("DogIntel", "used successfully");
                if (healthCost > 0)
                {
                    // healthCost is dealt as damage from the intel's tile, with no knockback and
                    // no dealer.
                    person.TakeDamageAndKnockback(healthCost, 0, gridPosition, null, false);
                }
            }
        }

        private void Update()
        {
            // Checked on every frame, so the intel is removed on the first Update in which these
            // conditions hold.
            if (hardModeOnly && !Mode.LevelEditor() && !Managers.Options.ExtraLevelMana)
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }

        public override bool OnCursorOver()
        {
            Managers.UI.ShowInfoPanel("Intel", "Collect to gain 1 mana.");
            Managers.UI.infoPanel.statusItems.ShowStatusItem("+1", Managers.StatusItems["Mana"]);
            return true;
        }

        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);

            FindModel();
            if (model != null)
            {
                // Position and rotation are written only when a model was found.
                _writer.WriteComment("Intel");
                _writer.WriteData("intelModelPosition", model.position);
                _writer.WriteData("intelModelRotation", model.rotation);
            }
        }

        private void SetVisibility(bool visible)
        {
            model.gameObject.SetActive(visible);
            if (fire != null)
            {
                fire.SetActive(visible);
            }
        }

        public override void LoadData(DataBlock _data)
        {
            base.LoadData(_data);

            FindModel();
            if (model != null)
            {
                if (used)
                {
                    SetVisibility(false);
                }
                else
                {
                    SetVisibility(true);

                    // Each saved value falls back to the model's current transform when the data
                    // block has no entry.
                    model.position = _data.GetVector3ValueOrDefault("intelModelPosition", model.position);
                    model.rotation = _data.GetQuaternionValueOrDefault("intelModelRotation", model.rotation);
                }
            }
        }
    }
}
