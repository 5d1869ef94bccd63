// The campaign's close and what runs under all of it: the credits map scene (MapCredits3 on its own board), the
// credits scene with its CreditsScroller and an outcome for each choice, the perk points the Perks stage shares out,
// and the music: a SceneMusic in each scene, the levels' tracks in the music data (blank clips).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wizards.Music;
using Wizards.People;
using Wizards.Perks;
using Wizards.UI;
using static Placeholders;

public static class ExampleCampaign
{
    public const string CreditsMapScene = "Scene-CreditsMap", CreditsScene = "Scene-Credits";
    public const string CreditsScript = nameof(MapCredits3), CreditsMapStage = "Map_MapCredits3", CreditsStage = "Credits";
    /// <summary>The credits map's cards: the seer and the two lives she can choose between (the Necro card the script shows first).</summary>
    public static readonly (string name, Vector2 at)[] CreditsCards =
    {
        ("Necro", new Vector2(-20, 8)), ("Seer", new Vector2(0, 8)), ("RetireToLiboli", new Vector2(-15, -8)), ("AdviseInKalan", new Vector2(15, -8)),
    };
    /// <summary>The track every level of the example names (musicTrackCategory / musicTrackName).</summary>
    public static readonly MusicTrackName LevelTrack = new MusicTrackName("Example", "Office");

    public static void Build(GameObject permanentEssentials)
    {
        // The Perks stage shares its experience out to the recruited wizards: the Seer gets a point (her second perk stays locked).
        var perks = permanentEssentials.GetComponentInChildren<PerkManager>(true);
        perks.experienceData.experiencePerStage = 100;
        perks.experienceData.configs = new List<ExperienceDataSO.CharacterPerkConfig>();
        foreach (var character in new[] { CharacterNames.NavySeer, CharacterNames.WitchCop })
            perks.experienceData.configs.Add(new ExperienceDataSO.CharacterPerkConfig { character = character, xpPerkCurve = AnimationCurve.Linear(0, 1, 1, 1), perksRemainingAtEnd = 1 });

        var manager = permanentEssentials.GetComponentInChildren<MusicManager>(true);
        manager.permanentMusicSource.gameObject.AddComponent<AudioSource>();
        manager.permanentMusicSource.gameObject.SetActive(true);
        var music = manager.musicData;
        music.tracks = new List<MusicDataTrack> { new MusicDataTrack { name = LevelTrack, audioClip = Clip("Office") } };

        SceneManager.RegisterScene(CreditsMapScene, () => { new GameObject("Main Camera").AddComponent<Camera>().gameObject.tag = "MainCamera"; ExampleMapJobs.BuildMapScene(CreditsCards); Music("Credits Map"); ExampleGame.Creator(Wizards.Stages.StageType.MapCredits); });
        SceneManager.RegisterScene(CreditsScene, () => { BuildCredits(); Music("Credits"); ExampleGame.Creator(Wizards.Stages.StageType.Scene); });
    }

    /// <summary>The scene's music: a SceneMusic holding a blank clip, which MusicManager.StartMusicForScene plays.</summary>
    public static SceneMusic Music(string name)
    {
        var scene = new GameObject("SceneMusic").AddComponent<SceneMusic>();
        scene.track = Clip(name);
        scene.looping = true;
        return scene;
    }

    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    /// <summary>The credits: a scrolling column with an outcome for each credits choice, and the Main Menu and Move On buttons.</summary>
    static void BuildCredits()
    {
        new GameObject("Main Camera").AddComponent<Camera>().gameObject.tag = "MainCamera";
        var canvas = new GameObject("Credits", typeof(RectTransform));
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<SetMenuSceneGameMode>(); // the menu mode, in which its buttons show
        var column = Child(canvas.transform, "Column", true);
        column.transform.position = new Vector3(Screen.width / 2f, 0);
        var scroller = column.AddComponent<CreditsScroller>();
        scroller.speed = 200;
        scroller.minSpeed = 50;
        scroller.maxSlowDistance = 200;
        scroller.minSlowDistance = 20;
        scroller.startingCenter = Child(column.transform, "Start", true);
        float y = 0;
        foreach (var (name, _) in CreditsCards)
        {
            if (name == "Necro" || name == "Seer") continue;
            var outcome = Child(column.transform, name, true).AddComponent<CreditsOutcome>();
            outcome.mapItemName = name;
            outcome.transform.localPosition = new Vector3(0, y -= 300);
            Add<TMPro.TextMeshProUGUI>(outcome.transform, "Text");
        }
        scroller.lastItem = scroller.stopWhenCentered = Child(column.transform, "End", true);
        scroller.lastItem.transform.localPosition = new Vector3(0, y - 300);
        scroller.mainMenuButton = Button(canvas.transform, "Main Menu", new Vector2(Screen.width / 2f - 200, 90)); // side by side below the column
        scroller.moveOnButton = Button(canvas.transform, "Move On", new Vector2(Screen.width / 2f + 200, 90));
        Fill(scroller, column.transform, null);
        scroller.startAtAndResolve = null;
    }

    static MainMenuButton Button(Transform parent, string name, Vector2 at)
    {
        var go = Child(parent, name, true);
        go.transform.localPosition = at;
        go.AddComponent<RoundedPanel>();
        var button = go.AddComponent<MainMenuButton>();
        Fill(button, go.transform, null, 1);
        return button;
    }
}
