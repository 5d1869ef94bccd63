using Wizards;
using UnityEngine;

public class Costume : MonoBehaviour
{
	/** The name of this costume in the save file. */
	public string saveName;
	/** The name of this costume as it appears in the UI. */
	public string displayName;
	/** The cost to unlock this costume */
	public int unlockCost;
	/* Is this a special costume that is not a simple variant of a base costume?*/
	public bool special;

}
