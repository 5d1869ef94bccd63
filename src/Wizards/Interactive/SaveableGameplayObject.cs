/*
 * Base behaviour that gives a gameplay object its grid position and an instance id, both read
 * through a PrefabSaveBehaviour on the same object, which Awake finds.
 */
using UnityEngine;
using Wizards.SaveSystem;

namespace Wizards.Interactive
{
	public class SaveableGameplayObject : MonoBehaviour
	{
		private PrefabSaveBehaviour mySaveBehaviour;

		public bool HasSaveBehaviour { get { return mySaveBehaviour != null; } }


		public virtual int InstanceID { get { return mySaveBehaviour.instanceID; } }


		public void AssignInstanceID()
		{
			mySaveBehaviour.AssignInstanceID();
		}


		public GridPosition gridPosition { get { return transform.position.AsGridPosition(); } }


		protected virtual void Awake()
		{
			mySaveBehaviour = GetComponent<PrefabSaveBehaviour>();
		}
	}
}
