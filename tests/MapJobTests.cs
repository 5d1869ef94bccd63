using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Wizards.SaveSystem;
using Xunit;

// J32 the clue map: the example's map stage in the hub's Map scene, with the strings' labels dragged by the
// mouse and the map's own buttons.
public class MapJobTests
{
    static string Saved(string file) => File.ReadAllText(Path.Combine(SaveManager.saveDirectory, file));
    static MapItem Card(string name) => Managers.Map.FindMapItemByName(name);
    static bool Shown(params string[] cards) => Game.Shown(cards);

    /// <summary>The map stage loaded in the hub, once the script's first two cards have appeared.</summary>
    static void OpenMap()
    {
        Game.PlayTo(ExampleMapJobs.StageID);
        Game.Run(() => Managers.Map?.stageScript != null && Shown("Witch", "Seer"));
    }

    /// <summary>Drags the label of from's string meant for to with the mouse, and drops it on a card (to's by default).</summary>
    static MapConnection Connect(string from, string to, string onto = null) => Game.Connect(from, to, onto);

    // J32: each string dragged onto its card; the last one right completes the stage and saves the map.
    [Fact]
    public void J32_ConnectingEveryClueRightCompletesTheMapStage()
    {
        OpenMap();
        Assert.Equal(1, Managers.Map.GetConnectionsToSetCount());
        Connect("Witch", "Seer");
        Game.Run(() => Shown("Liv", "Rushwater"));
        Connect("Seer", "Liv");
        Connect("Liv", "Rushwater");
        Game.Run(() => Shown("Necro", "Reactor"));
        Connect("Liv", "Necro");
        Connect("Reactor", "Liv");
        Game.Run(() => Managers.Stage.IsStageCompleted(ExampleMapJobs.StageID));
        Assert.False(Managers.MetaMenu.mapLock);
        Assert.Equal("no connections left to make", Managers.Map.GetMetaMenuObjective());
        Assert.Contains("LivConnection1destinationMapItem = Necro", Saved("MapData.txt"));
        Assert.Contains("completedStage[] = " + ExampleMapJobs.StageID, Saved("Progress.txt"));
    }

    [Fact]
    public void AWrongConnectionStaysToMakeUntilTheButtonDisconnectsIt()
    {
        OpenMap();
        Connect("Witch", "Seer");
        Game.Run(() => Shown("Liv", "Rushwater"));
        var wrong = Connect("Seer", "Liv", onto: "Rushwater");
        Assert.Same(Card("Rushwater"), wrong.destinationMapItem);
        Assert.Equal(2, Managers.Map.GetConnectionsToSetCount());

        var button = Object.FindObjectOfType<DisconnectWrongConnectionsButton>();
        Game.ClickAt(button);
        Assert.False(wrong.IsConnected());
        Assert.Same(Card("Seer"), Card("Witch").currentConnections[0].destinationMapItem);
    }

    // J32: a card clicked three times, the mouse shaking a little during each click, opens its details each time.
    [Fact]
    public void ClicksWithALittleShakeEachOpenTheCardsDetails()
    {
        OpenMap();
        for (int click = 0; click < 3; click++)
        {
            Vector3 at = Card("Seer").transform.position;
            Mouse.current.MoveTo(at);
            Game.Frames(2);
            Mouse.current.Press("leftButton");
            Game.Frames(1);
            Mouse.current.MoveTo(at + new Vector3(15, 0));
            Game.Frames(1);
            Mouse.current.Release("leftButton");
            Game.Frames(2);
            Assert.True(Managers.Map.detailsView); // a click, not a drag
            Game.Run(() => !Managers.Map.zoomRunning);
            Game.ClickAt(Managers.Map.zoomOutButton.GetComponent<Button>());
            Game.Run(() => !Managers.Map.zoomRunning && !Managers.Map.detailsView);
        }
    }
}
