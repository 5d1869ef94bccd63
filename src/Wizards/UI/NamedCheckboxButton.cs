/*
 * Checkbox button that adds only a field name string set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Wizards.UI
{
  public class NamedCheckboxButton : CheckboxButton
  {
    public string     fieldName;
  }
}
