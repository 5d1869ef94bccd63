/*
 * A condition saved as Mildfire that plays onAddSound when first gained and, on every add to a
 * Wizard, sends OnMildfire with the owner.
 */
using UnityEngine;

namespace Wizards.People
{
    [CreateAssetMenu(menuName = "Conditions/MildfireCondition")]
    public class MildfireCondition : Condition
    {
        public AudioClip onAddSound;


        public override void OnAdd()
        {
            base.OnAdd();
            
            // AddCondition calls OnAdd after changing the count, so stacking onto an existing
            // condition never plays the sound.
            if (count == 1)
            {
                Managers.Sound.PlaySound(onAddSound, SoundType.Gameplay);
            }

            if (owner is Wizard)
            {
                Managers.Message.SendMessage("OnMildfire", owner);
            }
        }

        protected override string GetSaveName()
        {
            return "Mildfire";
        }
    }
}
