/*
 * Runs mission generation as a coroutine on this component, reports its progress while it runs,
 * then loads and plays the first generated level. GenerateAndLoadMission falls back to the default
 * recipe and starts the timed routine. The routine keeps the MissionGenerator in a field, so
 * InProgress stays true until the level has been loaded, played and faded in.
 */
using System.Collections;
using UnityEngine;
using Wizards.SaveSystem;
using Wizards.Stages;

namespace Wizards.LevelBuilding
{
    public class MissionGenManager : MonoBehaviour
    {
        MissionGenerator missionGen;

        public MissionRecipe defaultMissionRecipe;

        public bool InProgress { get { return missionGen != null; } }
        public float Progress { get { return InProgress ? missionGen.Progress : 0; } }

        public void GenerateAndLoadMission(MissionRecipe _recipe = null, string _stageID = null)
        {
            if (_recipe == null)
            {
                _recipe = defaultMissionRecipe;
            }

            // This one timer object is passed into every step of the generator and yielded between
            // them.
            var timer = new CoroutineTimer(1 / 30f);
            StartCoroutine(GenerateAndLoadMissionRoutine(_recipe, timer, _stageID).AsTimedCoroutine());
        }

        IEnumerator GenerateAndLoadMissionRoutine(MissionRecipe _recipe, CoroutineTimer _timer, string _stageID)
        {
            missionGen = new MissionGenerator(_recipe);

            yield return missionGen.GenerateMission(_timer, _stageID);

            // Waiting here gives the deleted level's OnDestroyed calls a frame to run before the
            // next level is loaded.
            yield return null; // to process OnDestroyed calls for the deleted level

            LevelFile file = missionGen.GetFirstLevel();
            var previousFile = Managers.Save.GetPreviousSessionLevel();
            // If the last session's level lives in the same generated folder, that saved level is
            // resumed instead of the first one.
            if (previousFile.GetDirectory() == file.GetDirectory())
            {
                file = previousFile;
            }
            Managers.Level.LoadLevel(file, LevelManager.ReturnMode.Campaign);
            Managers.Level.PlayCurrentLevel();
            Managers.Fade.FadeIn();

            // Clearing the field sets InProgress back to false and Progress back to 0.
            missionGen = null;
        }
    }
}
