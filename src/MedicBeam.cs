/*
 * Lets the user aim a beam at a friendly person whose class name is not "Chapel Absolver", and
 * picks the nearest one for automatic targeting. Each frame, while a planned target exists, it
 * keeps the animator's "protect" flag on and stretches a two-point preview line from the muzzle to
 * the target. When there is no target, or the ability is destroyed, the preview line is removed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wizards.People;

[CreateAssetMenu(menuName = "Abilities/Medic Beam")]
public class MedicBeam : PredictedShootWizard
{
    [Header("Medic Beam")]
    public GameObject previewBeamPrefab;
    private LineRenderer previewBeam;

    private static readonly string activeAnimationBool = "protect";

    protected override IEnumerable<Person> TargetList()
    {
        return user.GetFriendlyTargetsList(false).Where(_person => _person.classSO.className != "Chapel Absolver");
    }

    /// <summary>
    /// The `_fromPosition` argument is ignored; distance is measured from the user's own grid
    /// position. It returns `NullGridPosition` when no candidates exist.
    /// </summary>
    public override GridPosition FindBestTargetPosition(GridPosition _fromPosition)
    {
        Dev.Log("TrackerTarget", "FindBestTargetPosition");
        Person myPerson = Dev.GetClosestObjectInList(TargetList(), user.gridPosition);
        if(myPerson == null)
        {
            Dev.Log("MedicBeam", "No targets at all");
            return GridPosition.NullGridPosition;
        }
        Dev.Log("MedicBeam", "Choosing target:", myPerson.displayName);
        return myPerson.gridPosition;
    }


    private void ClearPreview()
    {
        if(previewBeam != null)
        {
            // Unity's `Destroy` is deferred to the end of the frame, so deactivating first hides
            // the line at once. Nulling the field lets `Update` create a fresh line later.
            previewBeam.gameObject.SetActive(false);
            Destroy(previewBeam.gameObject);
            previewBeam = null;
        }
    }

    public override void Update()
    {
        base.Update();

        bool planning = plannedTarget != null;
        user.myAnimator.SetBool(activeAnimationBool, planning);

        if (planning)
        {
            if (previewBeam == null)
            {
                // Created only on the first planning frame, as a child of the user.
                previewBeam = Instantiate(previewBeamPrefab, user.transform).GetComponent<LineRenderer>();
            }
            previewBeam.transform.position = user.myMuzzle.transform.position;
            previewBeam.transform.LookAt(plannedTarget.transform.position + Dev.bulletOffset);

            // Both endpoints are recomputed every frame, so the beam follows the muzzle and target
            // as they move.
            previewBeam.positionCount = 2;
            previewBeam.SetPosition(0, user.myMuzzle.transform.position);
            previewBeam.SetPosition(1, plannedTarget.transform.position + Dev.bulletOffset);
        }
        else
        {
            ClearPreview();
        }

        
    }

    private void OnDestroy()
    {
        ClearPreview();
    }
}
