// What the editor tools, Steam, feedback, logging and music jobs (J37-J47) need from the scene: the feedback
// board's name, the crash logger, and the music manager's sources and commentary tapes.
using System.Collections.Generic;
using UnityEngine;
using Wizards.Music;
using static Placeholders;

public static class ExampleToolsJobs
{
    public const string Commentary = "Lobby Commentary";

    public static void Build(GameObject permanentEssentials)
    {
        var t = permanentEssentials.transform;
        t.GetComponentInChildren<FeedbackManager>(true).Set("trelloBoard", "Example Feedback");
        Child(t, "UncaughtExceptionLogger").AddComponent<UncaughtExceptionLogger>();
        var music = t.GetComponentInChildren<MusicManager>(true);
        music.musicSourcePrefab = ExamplePrefabs.UIPrefab<MusicAudioSource>(typeof(AudioSource)).gameObject;
        music.musicData.commentaryTracks = new List<AudioClip> { AudioClip.Create(Commentary, 44100 * 60, 1, 44100, false) };
    }

    /// <summary>J41: the title menu's Workshop Levels panel, with the entry it lists each subscribed item by.</summary>
    public static Wizards.UI.MainMenuScene BuildTitlePanels(Wizards.UI.MainMenuScene scene)
    {
        var go = Child(scene.transform, "WorkshopPanel", true);
        go.SetActive(false);
        var panel = go.AddComponent<Wizards.UI.WorkshopPanel>();
        panel.customLevelEntryPrefab = ExamplePrefabs.UIPrefab<WorkshopPanelEntry>().gameObject;
        Fill(panel, panel.transform, null);
        return scene;
    }
}
