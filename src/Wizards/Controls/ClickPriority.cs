/*
 * Ranks who may take a click: the manager compares members with >= and keeps the highest one
 * requested each frame, so declaration order is the ranking.
 */
namespace Wizards.Controls
{
    public enum ClickPriority
    {
        nullPriority,
        dialogProgressPriority,
        speechBubbleCompletePriority,
        deselectPriority,
        generalSelectPriority,
        unitSelectPriority,
        issueOrderPriority,
        startRotatingPriority,
        startPanningPriority,
        portraitSelectPriority,
        eventLogSummonPriority,
        startPlacingPriority,
        mapPanningPriority,
        mapDetailsClickPriority,
        mapGroupGrabbingPriority,
        mapItemGrabbingPriority,
        mapItemScalingPriority,
        mapConnectionGrabbingPriority,
        popupPriority,
        buttonPriority,
        abilityButtonPriority,
        tutorialBoxPriority,
        skipDelayPriority,
        scrollingLogPriority,

        /// <summary>
        /// These outrank every new-click priority so an ongoing rotate, pan or drag keeps the
        /// click; dragging stays last because CurrentlyDraggingSomething tests &gt;= it.
        /// </summary>
        alreadyRotatingPriority,
        alreadyPanningPriority,
        alreadyDraggingPriority
    }
}
