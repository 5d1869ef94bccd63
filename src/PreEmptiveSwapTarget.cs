/*
 * Destroys its own GameObject in the first LateUpdate after its owner is unset or destroyed.
 */
using UnityEngine;
using Wizards.People;

public class PreEmptiveSwapTarget : MonoBehaviour
{
	public Person owner;


	#region Unity Messages
	void LateUpdate()
	{
		if (owner == null)
		{
			Dev.Log("PreEmpt", "swapmarker owner is gone, destroying self");
			Destroy(gameObject);
		}
	}
	#endregion
}
