/*
 * Defines a custom effect for Unity's post-processing stack. RewindSmear holds the
 * volume-blendable settings and registers the renderer to run after the stack under "Custom/Rewind
 * Smear". RewindSmearRenderer copies the settings into a hidden shader each render and draws the
 * source through it onto the destination. blend scales both the offset and the colour's alpha, so
 * a blend of 0 gives no offset and a fully transparent tint.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

[PostProcess(typeof(RewindSmearRenderer), PostProcessEvent.AfterStack, "Custom/Rewind Smear", true)]
public class RewindSmear : PostProcessEffectSettings
{
    public FloatParameter offsetMagnitude = new FloatParameter { value = 0.05f };
    public FloatParameter verticalCycle = new FloatParameter { value = 500f };
    public FloatParameter stripeCycle = new FloatParameter { value = 100f };
    public FloatParameter stripeMagnitude = new FloatParameter { value = 6 };
    public FloatParameter timeMultiplier = new FloatParameter { value = 0.2f };
    public ColorParameter color = new ColorParameter { value = new Color(1, 1, 1, 0) };
    [Range(0, 1)] public FloatParameter blend = new FloatParameter { value = 1 };

    /// <summary>
    /// Not advanced here; the stripe offset is timeMultiplier times time, for example 0.2 × 10 = 2.
    /// </summary>
    public FloatParameter time = new FloatParameter { value = 0 };
}

public class RewindSmearRenderer : PostProcessEffectRenderer<RewindSmear>
{
    public override void Render(PostProcessRenderContext context)
    {
        var sheet = context.propertySheets.Get(Shader.Find("Hidden/Custom/RewindSmear"));
        var col = settings.color.value;
        // The default colour alpha is 0, so the tint stays invisible until an alpha is set. An
        // alpha of 0.5 with a blend of 0.4 gives 0.2.
        col.a *= settings.blend;
        // For example, the default offset of 0.05 at a blend of 0.5 passes 0.025.
        sheet.properties.SetFloat("_OffsetMagnitude", settings.offsetMagnitude * settings.blend);
        sheet.properties.SetFloat("_VerticalCycle", settings.verticalCycle);
        sheet.properties.SetFloat("_StripeCycle", settings.stripeCycle);
        sheet.properties.SetFloat("_StripeMagnitude", settings.stripeMagnitude);
        sheet.properties.SetFloat("_StripeOffset", settings.timeMultiplier * settings.time);
        sheet.properties.SetColor("_Color", col);
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
