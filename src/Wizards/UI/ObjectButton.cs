/*
 * A button that carries a Unity object and a label and passes that object to a caller-supplied
 * action when clicked. It is visible only while a menu mode is active.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

namespace Wizards.UI
{
    public class ObjectButton : Button
    {
        Object obj;

        public delegate void ClickAction(Object _obj);
        ClickAction action;

        protected override void Awake()
        {
            base.Awake();

            // White for both states, so the colour does not change with selection.
            activeColour = Color.white;
            unselectedColour = Color.white;

            myText.text = "";
        }

        /// <summary>
        /// Must be called before any click, since OnClicked calls action.
        /// </summary>
        public void SetObject(Object _obj, string _label, ClickAction _action)
        {
            obj = _obj;
            myText.text = _label;
            action = _action;
        }

        protected override void OnClicked()
        {
            base.OnClicked();
            action(obj);
        }

        protected override bool ShouldBeVisible()
        {
            return Mode.AnyMenu() && gameObject.activeInHierarchy;
        }
    }
}
