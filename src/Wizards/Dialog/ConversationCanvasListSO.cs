using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Wizards.People;

namespace Wizards.Dialog
{
	// keep track of this so I can pass it to the level manager to handle level editor dialog - store it in my menu levelmanager
	[CreateAssetMenu(menuName = "Management/Conversation Canvas List")]
	public class ConversationCanvasListSO : AssetListSO<ConversationCanvas>
	{
		private const string folder = "Assets/_Dialog/Conversation Canvases";

		[FormerlySerializedAs("finaleConversationCanvas")]
		public MidGameConversationCanvas midGameConversationCanvas;

		protected override ConversationCanvas defaultValue => null;

		public override IEnumerable<ConversationCanvas> FindAllAssets()
		{
			// Returns nothing, so no canvases are found automatically.
			return Enumerable.Empty<ConversationCanvas>();
		}

		public override string GetAssetName(ConversationCanvas _canvas)
		{
			// The save name identifies the canvas in saved levels, so it needs to be unique.
			return _canvas.saveName;
		}
	}
}
