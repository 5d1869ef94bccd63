/*
 * Button that loads a single flashback level, or calls LoadFlashbackMission in the multi-level
 * case, when clicked. SetLevel labels it with the level header's name, falling back to the file
 * name, or with "Play" for proving grounds and "Play All" for a full mission. When a meta menu
 * exists, its leave hook runs first, and that menu can block the button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards.SaveSystem;
using Wizards.Stages;

namespace Wizards.UI
{
  public class MissionSelectLevelButton : Button
  {
    public bool             provingGrounds;
    LevelFile               level;
    bool                    singleLevel;

    public void SetLevel(LevelFile _level, bool _singleLevel = true)
    {
      Awake();

      level = _level;
      singleLevel = _singleLevel;

      var header = Managers.Save.ReadLevelHeader(_level.FullName);
      var name = string.IsNullOrWhiteSpace(header.name) ? _level.FileName : header.name;

      if (_singleLevel)
      {
        myText.text = provingGrounds ? "Play" : name;
      }
      else
      {
        myText.text = "Play All";
      }
    }


    protected override void OnClicked()
    {
      base.OnClicked();

      if (Managers.MetaMenu != null)
      {
        Managers.MetaMenu.OnBeforeLeaveMetaMenu();
      }

      if (singleLevel) { Managers.Stage.LoadFlashbackLevel(level); }
      else { Managers.Stage.LoadFlashbackMission(level); }
    }

    protected override bool ShouldBeVisible() => Mode.AnyMenu() && gameObject.activeInHierarchy;
    public override bool IsAvailable() => base.IsAvailable() && (Managers.MetaMenu == null || !Managers.MetaMenu.BlockMissionSelect);

    protected override bool ShouldShowBorder() => false;
    protected override bool ShouldShowBackground() => clickable;
  }
}
