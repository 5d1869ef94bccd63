/*
 * Shows one level-end result row, for either a level objective or a character's confidence goal.
 * SetObjective or SetConfidenceGoal fills the name, icon and result styling. AppearanceRoutine
 * then reveals the row and its result in timed, sound-backed steps, and AppearInstant shows
 * everything at once. Both paths end by passing any confidence goal to ProcessGoal on the
 * ConfidencePoints manager, which is the points change that LevelEndCharacterPortrait picks up
 * each frame.
 */
using System.Collections;
using System.Collections.Generic;
using Wizards.LevelBuilding;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Wizards.UI
{
    public class LevelEndObjectiveResult : TimedAppearance
    {
        public float resultAppearanceDelay;
        public AudioClip resultAppearanceSound;
        public float newPointAppearanceDelay;
        public AudioClip newPointAppearanceSound;

        [Header("Objective Result")]
        public Sprite objectiveSprite;
        public Sprite confidenceGoalSprite;
        public CanvasGroup objectiveNamePanel;
        public Image objectiveIcon;
        public TextMeshProUGUI objectiveName;
        public CanvasGroup resultPanel;
        public TextMeshProUGUI resultText;
        public Color failedColor;

        /// <summary>
        /// Stays null for objective rows, so ProcessConfidenceGoal does nothing for them.
        /// </summary>
        ConfidenceGoal confidenceGoal;

        public void SetObjective( LevelObjective _objective )
        {
            objectiveName.text = _objective.Name;
            // Objective rows always use full opacity and a green icon; only the result text
            // reflects completion.
            objectiveNamePanel.alpha = 1f;
            objectiveIcon.sprite = objectiveSprite;
            objectiveIcon.color = Color.green;

            if ( _objective.IsObjectiveComplete() )
            {
                resultText.text = "Complete";
                resultText.color = Color.green;
            }
            else
            {
                // SHOULD NEVER HAPPEN
                Dev.LogWarning("LevelEnd", "Level End Objective present but incomplete:", _objective.Name);
                resultText.text = "Incomplete";
                resultText.color = Color.red;
            }
        }

        public void SetConfidenceGoal( ConfidenceGoal _goal )
        {
            confidenceGoal = _goal;

            // The character's signature colour tints the icon and, for a newly completed goal, the
            // result text.
            var col = Managers.Characters.GetClassData( _goal.character ).signatureColour;

            objectiveName.text = _goal.GetGoalName( false );
            objectiveIcon.sprite = confidenceGoalSprite;
            objectiveIcon.color = col;

            // If previously completed, grey out panel
            if ( _goal.PreviouslyCompleted() )
            {
                // Checked before IsObjectiveComplete, so a goal completed both before and now is
                // shown greyed out in failedColor, not in the character's colour.
                objectiveNamePanel.alpha = 0.5f;
                resultText.text = "Complete";
                resultText.color = failedColor;
            }

            // If complete, show in the character's colour
            else if ( _goal.IsObjectiveComplete() )
            {
                objectiveNamePanel.alpha = 1f;
                resultText.text = "Complete";
                resultText.color = col;
            }

            // If not complete, show incomplete styling
            else
            {
                objectiveNamePanel.alpha = 0.5f;
                resultText.text = "Nope";
                resultText.color = failedColor;
            }
        }

        void ProcessConfidenceGoal()
        {
            // This null check lets the same appearance routines serve objective rows.
            if ( confidenceGoal!=null )
                Managers.ConfidencePoints.ProcessGoal( confidenceGoal );
        }

        public override IEnumerator AppearanceRoutine()
        {
            // The result is hidden first so it appears only in the second timed step.
            resultPanel.alpha = 0f;
            // Realtime waits keep the sequence running at its normal pace whatever Time.timeScale
            // is.
            yield return new WaitForSecondsRealtime(appearanceDelay);
            Managers.Sound.PlaySound(appearanceSound, SoundType.Gameplay);
            canvasGroup.alpha = 1f;

            yield return new WaitForSecondsRealtime(resultAppearanceDelay);
            Managers.Sound.PlaySound(resultAppearanceSound, SoundType.Gameplay);
            resultPanel.alpha = 1f;

            // If completing a new confidence goal, do extra interstitial
            if ( confidenceGoal!=null && confidenceGoal.IsObjectiveComplete() && !confidenceGoal.PreviouslyCompleted() )
            {
                // Only a newly completed goal gets this extra pause and sound. Both branches end
                // in ProcessConfidenceGoal, so the goal is processed once per run, straight after
                // the result appears when it is not new.
                yield return new WaitForSecondsRealtime(newPointAppearanceDelay);
                Managers.Sound.PlaySound( newPointAppearanceSound, SoundType.Gameplay );

                ProcessConfidenceGoal();
            }
            else
            {
                ProcessConfidenceGoal();
            }
        }

        public override void AppearInstant()
        {
            canvasGroup.alpha = 1f;
            resultPanel.alpha = 1f;

            // The instant path still processes the goal, so skipping the animation does not skip
            // ProcessGoal.
            ProcessConfidenceGoal();
        }
    }
}
