/*
 * On Execute, shows a red overlay and drives its alpha along bloodoutFade across flashDuration,
 * once per Execute.
 */
using UnityEngine;
using UnityEngine.UI;

public class RedFlash : TimedScriptedAction
{
    /// <summary>
    /// The default EggTimer constructor uses real time, so the flash follows realtimeSinceStartup
    /// rather than scaled game time.
    /// </summary>
    EggTimer flashTimer = new EggTimer();
    public float flashDuration;
    public AnimationCurve bloodoutFade;
    public CanvasGroup bloodout;

    private void Awake()
    {
        bloodout.gameObject.ChangeActive(false);
    }

    public override void Execute()
    {
        base.Execute();
        flashTimer.SetAndStart(flashDuration);
    }

    public override void Update()
    {
        base.Update();

        // On the elapsed frame FractionProgressed is 1, so the overlay is left active at the
        // curve's end value. With a flashDuration of 0, FractionRemaining is 1, so the curve is
        // sampled at 0 instead. Pinging ends Ticking, so updates stop.
        if(flashTimer.Ticking)
        {
            bloodout.gameObject.ChangeActive(true);
            bloodout.alpha = bloodoutFade.Evaluate(flashTimer.FractionProgressed);

            if (flashTimer.ReadyToPing)
                flashTimer.Ping();
        }
    }
}
