/*
 * Arrow button that is shown only while its owning slider sets parentVisible.
 */
using UnityEngine;

namespace Wizards.UI
{
    public class SliderArrowButton : MainMenuButton
    {
        public bool parentVisible;

        protected override bool ShouldBeVisible()
        {
            return base.ShouldBeVisible() && parentVisible;
        }
    }
}
