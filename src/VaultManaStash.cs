/*
 * A vault floor section that CharacterNames.WitchCop can trigger once every VaultBreachGlyph has
 * been used and no wizard stands inside its area. Update lights the green zone tiles while all
 * glyphs are placed. Using the stash runs VaultTriggeredRoutine, which hides those tiles, moves
 * the targets on the stash tiles under movingPart, drops it with constant acceleration, fades out
 * and completes the level. The tile layout and bounds come from the sibling ManaStashShared.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
 
using Wizards;
using Wizards.People;
using Wizards.Interactive;
using Wizards.Effects;
using Wizards.LevelBuilding;
 
public class VaultManaStash : Interactible
{
    ManaStashShared stash;
    public Transform movingPart;

    public List<GameObject> greenZoneTiles = new List<GameObject>();

    public OneShotParticleEffect DetonatePFX;
 
    /// <summary>
    /// Set when the drop starts, so Update stops re-enabling the green zone tiles.
    /// </summary>
    bool fallen = false;
 
    override protected void Awake ()
    {
        base.Awake();
        stash = GetComponent<ManaStashShared>();
        fallen = false;
    }
    override protected void OnEnable ()
    {
        base.OnEnable();
        Managers.Message.StartListening("BeforeArtFinisher", OnBeforeArtFinisher);
    }
    override protected void OnDisable ()
    {
        base.OnDisable();
        Managers.Message.StopListening("BeforeArtFinisher", OnBeforeArtFinisher);
    }
	/// <summary>
	/// When BeforeArtFinisher arrives, reparents the floor tiles under each stash tile to this
	/// object; the listener is registered only while this object is enabled.
	/// </summary>
	void OnBeforeArtFinisher()
    {
        stash.ForEachTileInTheStash(delegate (GridPosition pos)
        {
            var floors = Managers.Level.levelTiles.FloorsAtPosition(pos).ToList();
            foreach (var floorTile in floors)
            {
                floorTile.SetChildOfGameObject(gameObject);
            }
        });
    }
 
    protected override bool WizardQualifiesForAbility (Wizard wizard)
    {
        return (wizard.classSO.character == CharacterNames.WitchCop);
    }
 
 
    bool AllGlyphsPlaced ()
    {
        // Returns true when no VaultBreachGlyph is unused, including when there are no glyphs at
        // all.
        foreach(var interactible in Lists.Interactibles)
        {
            if(interactible is VaultBreachGlyph && !interactible.used)
            {
                return false;
            }
        }
        return true;
    }
 
    void Update ()
    {
        if(!fallen)
        {
            bool allGlyphsPlaced = AllGlyphsPlaced();
            foreach(var tile in greenZoneTiles)
            {
                tile.SetActive(allGlyphsPlaced);
            }
        }
    }
 
    override public bool InteractingIsAllowedFromAndTo (GridPosition _position, GridPosition _fromPosition)
    {
        if(!AllGlyphsPlaced()) return false;
 
        foreach(var wizard in Lists.Wizards)
        {
            GridPosition pos = wizard.gridPosition;
            // An inclusive box around the stash position; for example, gridPosition.x 5 with xMin
            // 1 and xMax 2 covers x 4 to 7. Any wizard inside blocks use, and the two positions
            // passed in are not checked.
            if(pos.x >= stash.gridPosition.x - stash.xMin &&
               pos.x <= stash.gridPosition.x + stash.xMax &&
               pos.z >= stash.gridPosition.z - stash.zMin &&
               pos.z <= stash.gridPosition.z + stash.zMax)
            {
                return false;
            }
        }
        return true;
    }
 
    override public void UsedBy (Wizards.People.Person person)
    {
        base.UsedBy(person);
        StartCoroutine(VaultTriggeredRoutine());
    }
 
    IEnumerator VaultTriggeredRoutine ()
    {
        Managers.Camera.Screenshake();
        fallen = true;
        Managers.Message.SendMessage("VaultStashDropped");
        foreach(var tile in greenZoneTiles)
        {
            tile.SetActive(false);
        }
        Managers.Sound.PlaySound(Managers.Sound.explosionSound);
        DetonatePFX.Play();
 
        // Keeps the turn system busy while the explosion plays; the loop below signals again every
        // frame.
        Managers.Turn.UnitIsActingFor(1.0f);
        yield return new WaitForSeconds(0.5f);
        stash.ForEachTileInTheStash(delegate (GridPosition pos)
        {
            Dev.ListMembersAtPosition(pos, Lists.Targets).ForEach(delegate (TargetableObject _target)
            {
                _target.transform.SetParent(movingPart);
            });
        });
 
        const float fadeOutTime = 0.5f;
        const float totalTime = 2.0f;
 
        bool _faded = false;
        // Speed changes by -40 units/s every second, so after one second the part falls at about
        // 40 units/s and has dropped about 20 units, held one unit above Dev.cullFloor.
        const float accel = -40.0f;
        float _speed = 0;
        for(float _timer = 0; _timer < totalTime; _timer+= Time.deltaTime)
        {
            _speed += accel * Time.deltaTime;
            movingPart.MoveY(_speed * Time.deltaTime);
            if(movingPart.transform.position.y < Dev.cullFloor + 1)
            {
                movingPart.transform.SetY(Dev.cullFloor + 1);
            }
 
            // The fade starts only once, half a second into the fall, while the drop runs for two
            // seconds.
            if(!_faded && _timer >= fadeOutTime)
            {
                Managers.Fade.FadeOut(-1);
                _faded = true;
            }
 
            Managers.Turn.UnitIsActingSignal();
            yield return null;
        }
 
        Managers.Turn.CompleteLevel(false);
        Managers.InGameMenu.theCanvas.sortingOrder = 10;
    }
 
}
