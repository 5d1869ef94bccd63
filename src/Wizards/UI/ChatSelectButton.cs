/*
 * Button that launches a chat scene and tints its background while the chat is new. A click
 * records the launch and saves progress before the scene is opened.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards.SaveSystem;

namespace Wizards.UI
{
  public class ChatSelectButton : Button
  {
    public Color unplayedColor;

    UnlockableChat chat;

    public void SetChat(UnlockableChat _chat)
    {
      // Runs the button's setup directly, so that setup has run before newBackground is tinted
      // below.
      Awake();

      chat = _chat;

      if (Managers.Progress.IsNewChat(_chat))
      {
        newBackground.color = unplayedColor;
      }
    }


    protected override void OnClicked()
    {
      base.OnClicked();

      Managers.Progress.LaunchedChat(chat);
      Managers.Save.SaveProgressData();
      Managers.MetaMenu.LaunchChatScene(chat);
    }

    protected override bool ShouldBeVisible() => Mode.AnyMenu() && gameObject.activeInHierarchy;
  }
}
