/*
 * Tracks the survive-mode objective: every wizard present at level start must blink out. Text
 * switches to an orange warning once any wizard is down. Description reports the survived turn
 * count.
 */
using UnityEngine;
using Wizards.Dialog.Speech;
using Wizards.People;

namespace Wizards.Instructions
{
    public class BlinkOutInstruction : Instruction
    {
        protected override string Text
        {
            get
            {
                if (Managers.Turn.AnyWizardIsDown())
                {
                    return "<color=orange>Don't let any team member die</color> before they blink out";
                }
                else
                {
                    return "Use your Blink Out ability when you're ready to extract";
                }
            }
        }

        public override string Description
        {
            get { return $"All team members must Blink Out before they die. You've survived {Managers.Turn.surviveTurnCount} turns"; }
        }

        public override BlinkOutSurvive.Mode canBlinkOut
        {
            get { return BlinkOutSurvive.Mode.Survive; }
        }

        public override void CheckIfCompleted()
        {
            Dev.Log("BlinkedOutCount", "Blinked", Managers.Turn.wizardsBlinkedOut, "At start", Managers.Turn.wizardsPresentAtStartOfLevel);
            // Uses >= rather than ==: with 3 wizards at start, 3 blinked out completes, and a
            // count above the start count also completes. Each call recomputes the flag instead of
            // latching it.
            completed = Managers.Turn.wizardsBlinkedOut >= Managers.Turn.wizardsPresentAtStartOfLevel;
        }

        public override void Update()
        {
            base.Update();
        }

    }
}
