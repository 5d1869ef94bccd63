/*
 * Name-keyed list of Ink JSON TextAssets that ConversationManager looks up; each asset is listed
 * under its own name, and FindAllAssets supplies none.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.People;

namespace Wizards.Dialog
{
	[CreateAssetMenu(menuName = "Management/Dialog File List")]
	public class DialogFileListSO : AssetListSO<TextAsset>
	{
		private const string folder = "Assets/_Dialog/Dialog Scripts";
		protected override TextAsset defaultValue => null;

		public override IEnumerable<TextAsset> FindAllAssets()
		{
			return Enumerable.Empty<TextAsset>();
		}
		public override string GetAssetName(TextAsset _asset)
		{
			return _asset.name;
		}
	}
}
