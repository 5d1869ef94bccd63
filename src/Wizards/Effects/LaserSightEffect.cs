/*
 * Colours a laser sight line by allegiance, and switches the whole line to the highVis gradient
 * while the high-visibility option is on. The gradient the line has at Awake is kept as the
 * hostile colours. The enabled property hides MonoBehaviour.enabled and shows or hides the line
 * and its optional particles instead of the component.
 */
using UnityEngine;
using Wizards;

using Wizards.People;

namespace Wizards.Effects
{
    public class LaserSightEffect : MonoBehaviour
    {
        public GameObject      particles;

        public LineRenderer    line             { get; private set; }
        public Gradient        highVis;

        Gradient               hostileColors;
        Gradient               currentColors;

        bool                   usingHighVis;
        
        public  Gradient       friendlyColors;

        private void Awake()
        {
            line            = GetComponent<LineRenderer>();
            hostileColors   = line.colorGradient;
            currentColors   = hostileColors;

            usingHighVis    = false;
        }

        private void Update()
        {
            // The option is polled every frame, but the gradient is reapplied only when the
            // setting changes.
            if (usingHighVis != Managers.Options.highVisLaserSights)
            {
                usingHighVis = Managers.Options.highVisLaserSights;
                ApplyLineColour();
            }
        }

        public void MatchColoursToAllegiance(Allegiance allegiance)
        {
            // Enemies get the hostile gradient and every other allegiance gets friendlyColors. The
            // check compares references, so the line is repainted only when the chosen gradient
            // object changes.
            if (allegiance == Allegiance.Enemies)
            {
                if (currentColors != hostileColors)
                {
                    currentColors   = hostileColors;
                    ApplyLineColour();
                }
            }
            else
            {
                if (currentColors != friendlyColors)
                {
                    currentColors   = friendlyColors;
                    ApplyLineColour();
                }
            }
        }

        void ApplyLineColour()
        {
            // High visibility overrides the allegiance colours, but currentColors is still tracked
            // so it comes back when the option is turned off.
            line.colorGradient = usingHighVis ? highVis : currentColors;
        }

        /// <summary>
        /// Because this hides rather than overrides the base member, code that holds this object as
        /// a MonoBehaviour or Behaviour still reads the component's own enabled flag.
        /// </summary>
        public new bool enabled
        {
            get
            {
                return line.enabled;
            }
            set
            {
                line.enabled = value;
                if (particles != null)
                {
                    particles.SetActive(value);
                }
            }
        }
    }
}
