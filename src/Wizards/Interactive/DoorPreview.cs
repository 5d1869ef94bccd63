/*
 * Turns a Person's object into a frozen look-alike preview. It adds this component, removes the
 * Person and save components, turns the object 180 degrees and re-centres it. It also replaces
 * every material slot with one given material and disables all colliders. Awake keeps the class
 * data and pauses the animator with fidgets off.
 */
using System.Linq;
using UnityEngine;
using Wizards.Animation;
using Wizards.People;
using Wizards.SaveSystem;

namespace Wizards.Interactive
{
	public class DoorPreview : MonoBehaviour
	{
		public ClassData classSO { get; private set; }
		PersonAnimator myAnimator;
		
		void Awake()
		{
			// AddComponent runs Awake on an active object at once, and Destroy is deferred to the
			// end of the frame, so the Person is still there to read here.
			classSO = GetComponent<Person>().classSO;
			myAnimator = new PersonAnimator(GetComponentInChildren<Animator>());
			myAnimator.FidgetsEnabled = false;
			myAnimator.Pause();
		}
		
		public static DoorPreview CreateFromPerson(Person _person, Material _replacementMaterial, bool _offset = true)
		{
			DoorPreview _result = _person.gameObject.AddComponent<DoorPreview>();
			var _go = _person.gameObject;
			_go.name = _go.name + " (Preview)";
			_person.GetComponentInChildren<PersonAppearanceRandomiser>()?.Reset();
			Destroy(_person.GetComponent<Person>());
			Destroy(_person.GetComponent<PrefabSaveBehaviour>());
			_result.transform.Rotate(new Vector3(0, 180, 0), Space.Self);
			// Zeroing the local position puts the preview at its parent's origin; with _offset it
			// moves 0.4 along the parent's local z.
			_result.transform.localPosition = Vector3.zero;
			if (_offset)
				_result.transform.localPosition += new Vector3(0, 0, 0.4f);
			// Starting from an empty Renderer sequence lets mesh and skinned renderers be joined
			// into one loop.
			foreach (var _r in Enumerable.Empty<Renderer>().Concat(_result.GetComponentsInChildren<MeshRenderer>()).Concat(_result.GetComponentsInChildren<SkinnedMeshRenderer>()))
			{
				var _length = _r.sharedMaterials.Length;
				// Each renderer keeps its slot count, with every slot set from
				// _replacementMaterial.
				_r.sharedMaterials = _length.CreateArray(_replacementMaterial);
			}
			foreach (var _c in _result.GetComponentsInChildren<Collider>())
			{
				_c.enabled = false;
			}
			
			return _result;
		}
	}
}
