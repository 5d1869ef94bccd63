/*
 * Marks one character's confidence goal on a level line, showing or hiding its completed icon.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards.People;

namespace Wizards.UI
{
	public class ChapterSelectLevelConfidenceEntry : MonoBehaviour
	{
		public CharacterNames character;
		public GameObject completedIcon;

		#region Settup

		public void SetCompleted(bool _completed)
		{
			completedIcon.SetActive(_completed);
		}

		#endregion
	}
}
