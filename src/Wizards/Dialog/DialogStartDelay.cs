/*
 * Scene marker whose delayTime sets ConversationManager's delayTimer, holding off dialog after the
 * scene loads.
 */
using UnityEngine;

namespace Wizards.Dialog
{
	public class DialogStartDelay : MonoBehaviour
	{
		public float delayTime;
	}
}
