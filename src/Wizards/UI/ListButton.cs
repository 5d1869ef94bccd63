/*
 * Arrow selector that cycles through named values and shows the current name in a text field. The
 * arrows and the text background appear only while the pointer is over the control. SetEntries
 * must run before Value, ValueAs or the arrows are used. Any arrow press sets hasChanged, and only
 * Awake clears it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Wizards.UI
{
  public class ListButton : MonoBehaviour
  {
    public struct ListEntry
    {
      public readonly string  name;
      public readonly object  value;

      public ListEntry(string _name, object _value)
      {
        name = _name;
        value = _value;
      }
    }

    public MainMenuButton             leftButton;
    public MainMenuButton             rightButton;

    public RoundedPanel               textBackground;
    public TextMeshProUGUI            text;

    bool                              hovering;
    List<ListEntry>                   entries;
    int                               selectedIndex;

    public bool                       hasChanged;

    MouseOverCheck                    mouseOver;

    /// <summary>
    /// The setter compares each entry's value with Equals and selects the first match. A value that
    /// matches nothing logs an error and leaves the selection unchanged.
    /// </summary>
    public object Value    { get => entries[selectedIndex].value;
                             set {
                                   for (int i = 0; i < entries.Count; ++i)
                                   {
                                     if (entries[i].value.Equals(value))
                                     {
                                       selectedIndex = i;
                                       UpdateText();

                                       return;
                                     }
                                   }
                                   Dev.LogError("ListButton", $"Cannot set value \"{value}\", does not exist in list");
                                 }}

    void Awake()
    {
      hovering = false;

      selectedIndex = 0;

      // Assigning these switches both arrow buttons to code actions, overriding inspector choices.
      leftButton.AssignAction(OnLeft);
      rightButton.AssignAction(OnRight);

      hasChanged = false;

      mouseOver = new MouseOverCheck(this);
    }

    public void SetEntries(IEnumerable<ListEntry> _entries)
    {
      entries = new List<ListEntry>(_entries);
      selectedIndex = 0;

      UpdateText();
    }

    public T ValueAs<T>()
    {
      // Example: an entry holding a boxed int is returned by ValueAs<int>, while ValueAs<string>
      // logs and returns null.
      if (Value is T) { return (T)Value; }

      Dev.LogError("ListButton", $"ListButton Value is not {typeof(T).Name}, returning default");
      return default(T);
    }

    void Update()
    {
      hovering = mouseOver.Check();

      leftButton.gameObject.SetActive(hovering);
      rightButton.gameObject.SetActive(hovering);

      textBackground.enabled = hovering;
    }

    void UpdateText()
    {
      text.text = entries[selectedIndex].name;
    }

    public void OnLeft()
    {
      // Adding the count before the modulo keeps the index non-negative. With 3 entries, index 0
      // becomes (0 - 1 + 3) % 3 = 2.
      selectedIndex = ( selectedIndex - 1 + entries.Count ) % entries.Count;
      UpdateText();
      hasChanged = true;
    }

    public void OnRight()
    {
      // With 3 entries, index 2 wraps to (2 + 1) % 3 = 0.
      selectedIndex = ( selectedIndex + 1 ) % entries.Count;
      UpdateText();
      hasChanged = true;
    }

    void OnDisable() => hovering = false;
  }
}
