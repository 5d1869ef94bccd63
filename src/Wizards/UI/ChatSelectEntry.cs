/*
 * List entry for one unlockable chat. SetChat fills in its portraits, quoted description and new
 * badge. Update recolours the text and the play button on hover. A click marks the chat launched,
 * saves progress and opens the chat scene. The play button's colour is picked from four inspector
 * colours by whether the chat is still new and whether it is hovered.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards.SaveSystem;

namespace Wizards.UI
{
  public class ChatSelectEntry : Button
  {
    public Image                  leftPortrait;
    public Image                  rightPortrait;
    public TextMeshProUGUI        description;
    public TextMeshProUGUI        playLabel;
    public RoundedPanel           playButtonBackground;
    public GameObject             newBadge;

    public Color                  playedButtonColor;
    public Color                  playedButtonHighlight;
    public Color                  unplayedButtonColor;
    public Color                  unplayedButtonHighlight;

    UnlockableChat                chat;

    public void SetChat(UnlockableChat _chat)
    {
      chat = _chat;

      description.text = $"\"{_chat.description}\"";
      leftPortrait.sprite = Managers.Characters.GetClassData(_chat.leftCharacter).classPanelImage;
      rightPortrait.sprite = Managers.Characters.GetClassData(_chat.rightCharacter).classPanelImage;

      // Awake hides the badge; it is shown here only for a chat that is still reported new.
      newBadge.SetActive(Managers.Progress.IsNewChat(chat));

      AssignButtonColor(false);
    }

    protected override void Awake()
    {
      base.Awake();
      newBadge.SetActive(false);
    }

    protected override void Update()
    {
      base.Update();

      // Hovered text turns white; otherwise it takes the base button's unselected colour.
      var color = isHovering ? Color.white : unselectedColour;
      description.color = color;
      playLabel.color = color;

      AssignButtonColor(isHovering);
    }


    protected override void OnClicked()
    {
      base.OnClicked();

      // The launch is recorded and saved before the scene changes.
      Managers.Progress.LaunchedChat(chat);
      Managers.Save.SaveProgressData();
      Managers.MetaMenu.LaunchChatScene(chat);
    }

    protected override bool ShouldBeVisible() => Mode.AnyMenu() && gameObject.activeInHierarchy;

    /// <summary>
    /// Example: an unplayed chat under the pointer gets unplayedButtonHighlight. Once the chat is
    /// no longer reported new, the same hover gives playedButtonHighlight.
    /// </summary>
    void AssignButtonColor(bool _highlight)
    {
      if (Managers.Progress.IsNewChat(chat))
      {
        playButtonBackground.color = _highlight ? unplayedButtonHighlight : unplayedButtonColor;
      }
      else
      {
        playButtonBackground.color = _highlight ? playedButtonHighlight : playedButtonColor;
      }
    }
  }
}
