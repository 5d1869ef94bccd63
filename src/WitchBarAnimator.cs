/*
 * Sets the animator's lookLeft flag to true on leftTag and to false on rightTag; any other tag is
 * ignored.
 */
using UnityEngine;

using Wizards.SaveSystem;
using Wizards;
using Wizards.People;
using Wizards.Interactive;
 
public class WitchBarAnimator : TagHandler
{
    public string leftTag;
    public string rightTag;
    public Animator animator;
    
    public override void HandleTag (string tag)
    {
        if(tag == leftTag)
        {
            animator.SetBool("lookLeft", true);
        }
        else if(tag == rightTag)
        {
            animator.SetBool("lookLeft", false);
        }
    }
}
