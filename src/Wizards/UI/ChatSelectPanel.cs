/*
 * Each time the panel opens, it rebuilds the list of unlocked chats. Every chat gets an entry
 * created from a prefab and placed in either the played or the unplayed container, depending on
 * the progress manager.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI {

	public class ChatSelectPanel : AbstractMenuPanel {
		public Transform playedContainer;
		public Transform unplayedContainer;
		public GameObject chatEntryPrefab;

		public bool inChatSelectScene {
			get; set;
		}
		public override bool ShouldBeActive(MenuMode _mode) {
			return _mode == MenuMode.chatSelect;
		}

		public override void OnActivatePanel() {
			base.OnActivatePanel();

			// Both containers are emptied first, so reopening the panel never leaves duplicate
			// entries from an earlier visit.
			Dev.DestroyChildren(playedContainer);
			Dev.DestroyChildren(unplayedContainer);
			var chatList = Managers.Progress.AllUnlockableChats.Where(_chat => _chat.unlocked);
			foreach (var chat in chatList) {
				// A chat that has not been launched yet goes under unplayedContainer; every other
				// unlocked chat goes under playedContainer.
				Transform container = Managers.Progress.ChatNotYetLaunched(chat) ? unplayedContainer : playedContainer;
				GameObject obj = Instantiate(chatEntryPrefab, container);
				ChatSelectEntry entry = obj.GetComponent<ChatSelectEntry>();
				entry.SetChat(chat);
			}
			// This forces the layout to update right away, so the new entries are positioned
			// before they are shown.
			LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
		}
	}

}
