/*
 * Runs a fixed set of short triggered speech scripts during official levels and shows their lines
 * on a single GameSpeechCanvas. Each script is wrapped in a CasualSpeechState that holds its
 * completion flag and stage. Those values are saved per level and turn, and reloaded onto a fresh
 * set of scripts. Scripts completed in global progress are dropped after loading. Whenever scripts
 * are torn down, their OnDestroy is called first so they can unhook message listeners.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.SaveSystem;

namespace Wizards.Dialog.Speech
{
    public class CasualSpeechManager : SingletonSaveBehaviour, ISaveableComponent
    {
        public List<GameSpeechScript> allScripts = new List<GameSpeechScript>();

        public GameSpeechCanvas canvasPrefab;
        public GameSpeechCanvas canvas { get; private set; }
        public List<CasualSpeechState> currentScripts;

        public override string SaveName => nameof(CasualSpeechManager);

        public override SaveModes SaveMode => SaveModes.LevelAndTurnState;

        protected override void Awake()
        {
            base.Awake();

            // The list is created here so that Start and LoadData, which both fill it, always find
            // it ready.
            currentScripts = new List<CasualSpeechState>();
            if (canvas == null)
            {
                // Reuses a canvas already in the scene. Otherwise Update creates one from
                // canvasPrefab the first time an official level runs.
                canvas = FindObjectOfType<GameSpeechCanvas>();
            }
        }

        private void OnDestroy()
        {
            foreach (var _state in currentScripts)
            {
                _state.script.OnDestroy();
            }
        }

        private void Start()
        {
            CreateScripts();
        }

        private void CreateScripts()
        {
            LoadScript(new DeathsDoorWarlockSpeech());
            LoadScript(new FirstDeathsDoorSpeech());
            LoadScript(new PyroGhostTrafficSpeech());
            LoadScript(new UnsupportiveFireSpeech());
            LoadScript(new UnsupportiveRevengeSpeech());
            LoadScript(new DreamZanDefenestratedSpeech());
            LoadScript(new BossZanReactionSpeech());
            LoadScript(new LivDuckPredictiveBolt());
        }

        /// <summary>
        /// A script that is already tracked, as judged by Contains, is not added twice.
        /// </summary>
        public void LoadScript(CasualSpeechScript _script)
        {
            if (!currentScripts.Select(_entry => _entry.script).Contains(_script))
            {
                currentScripts.Add(new CasualSpeechState(_script));
            }
        }

        private void Update()
        {
            bool _showCanvas = false;

            // Nothing runs outside official level files, and the canvas is then left as it is.
            if (Managers.Level.currentFile.IsOfficial())
            {
                if (canvas == null)
                {
                    canvas = Instantiate(canvasPrefab, this.transform);
                    canvas.CanvasEnabled = false;
                }

                // Scripts are stepped only in game mode, and only while some state is still
                // visible or unfinished.
                if (currentScripts.Any(_entry => _entry.IsVisible || !_entry.completed)
                    && Mode.Game()
                )
                {
                    foreach (CasualSpeechState _script in currentScripts)
                    {
                        _script.Update(canvas);
                        if (_script.completed)
                        {
                            // A completed script is reported to progress on each frame it is
                            // stepped, for as long as it stays in the list.
                            Managers.Progress.CompleteSpeeches(_script.SaveName.AsEnumerable());
                        }
                    }

                    _showCanvas = currentScripts.Any(_entry => _entry.currentLine != null);
                }

                // Photo mode hides the canvas even while a line is showing.
                if (_showCanvas && !Managers.UI.photoMode)
                {
                    if (!canvas.CanvasEnabled)
                        canvas.CanvasEnabled = true;
                }
                else
                {
                    if (canvas != null)
                        canvas.CanvasEnabled = false;
                }
            }
        }

        /// <summary>
        /// Pushes every completed script name to progress and writes the progress data right away.
        /// </summary>
        public void RecordCompletedScripts()
        {
            if (Managers.Level.currentFile.IsOfficial())
            {
                var _newlyCompletedSpeeches = currentScripts
                    .Where(_state => _state.completed)
                    .Select(_state => _state.SaveName);

                Managers.Progress.CompleteSpeeches(_newlyCompletedSpeeches);
                Managers.Save.SaveProgressData();
            }
        }

        /// <summary>
        /// Gives each old script a chance to unhook before it is discarded, then rebuilds the same
        /// set in stage 0 and clears any shown casual dialog.
        /// </summary>
        public void ResetScripts()
        {
            foreach (var _state in currentScripts)
            {
                _state.script.OnDestroy();
            }

            currentScripts.Clear();
            CreateScripts();

            if (canvas != null)
            {
                canvas.ClearCasualDialog();
            }
        }

        /// <summary>
        /// A completed script writes only its completed flag, for example "scriptCompleted" plus
        /// its SaveName. An unfinished script writes its stage only when the stage is above 0. A
        /// script in stage 0 writes nothing and falls back to the defaults on load.
        /// </summary>
        public override void SaveData(IDataBlockRecorder _writer)
        {
            base.SaveData(_writer);

            foreach (var _state in currentScripts)
            {
                if (_state.completed)
                {
                    _writer.WriteData("scriptCompleted" + _state.SaveName, true);
                }
                else if (_state.Stage > 0)
                {
                    _writer.WriteData("scriptStage" + _state.SaveName, _state.Stage);
                }
            }
        }

        public override void LoadData(DataBlock _data)
        {
            // Resetting first means the loaded flags and stages land on fresh script objects and
            // not on ones left over from earlier play.
            ResetScripts();
            
            base.LoadData(_data);
            
            foreach (CasualSpeechState _state in currentScripts)
            {
                // Missing keys give false and 0, which is the state of a new script.
                _state.completed = _data.GetBoolValueOrDefault("scriptCompleted" + _state.SaveName, false);
                _state.Stage = _data.GetIntValueOrDefault("scriptStage" + _state.SaveName, 0);
            }
        }

        /// <summary>
        /// Runs after loading; scripts already completed in global progress are unhooked and then
        /// removed, so they never play again.
        /// </summary>
        public override void FinishLoadingData()
        {
            base.FinishLoadingData();
            
            foreach (var _state in currentScripts)
            {
                if (Managers.Progress.IsSpeechCompleted(_state.SaveName))
                {
                    // Clean up events for auto-completed states
                    _state.script.OnDestroy();
                }
            }

            currentScripts.RemoveAll(_state => Managers.Progress.IsSpeechCompleted(_state.SaveName));
        }
    }
}
