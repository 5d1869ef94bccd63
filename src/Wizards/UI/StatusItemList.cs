/*
 * Shows pooled status items under a parent transform, turning StatusData and values into a header,
 * description and colour. Each show call takes an instance from the ActivePoolableList, fills its
 * text and enables it. Every overload ends in the string-based ShowStatusItem, taking colour and
 * alwaysShowDescription from the StatusData and passing no sprite. BeforeShowItem and
 * AfterShowItem pass straight through to the pool's SwapActive and PoolStaleObjects.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Wizards.UI
{
    public class StatusItemList
    {
        ActivePoolableList<StatusItem> activeStatusItems;

        public StatusItemList(Transform _parent)
        {
            // Instances come from the prefab held by Managers.StatusItems and are parented under
            // _parent.
            activeStatusItems = new ActivePoolableList<StatusItem>(Managers.StatusItems.prefab, _parent);
        }

        public void ShowStatusItem(string _header, string _content, Color _color, bool showDescription = true, Sprite _sprite = null)
        {
            StatusItem item = activeStatusItems.GetInstance();
            item.SetText(_header, _content, _color, showDescription, _sprite);
            item.EnableObject();
        }

        public void ShowStatusItem(StatusData _statusData)
        {
            // Uses the fixed description field, not GetDescription, so no value is put into the
            // text.
            ShowStatusItem(_statusData.GetHeader(), _statusData.description, _statusData.colour, _statusData.alwaysShowDescription, null);
        }

        public void ShowStatusItem(int _value, StatusData _statusData)
        {
            ShowStatusItem( _statusData.GetHeader(_value), _statusData.GetDescription(_value), _statusData.colour, _statusData.alwaysShowDescription, null);
        }

        // May override the description on the status item.
        public void ShowStatusItem(string _value, StatusData _statusData, string _overrideDescription = null)
        {
            // Any non-null override, even an empty string, replaces GetDescription's text; the
            // header still comes from GetHeader(_value).
            if(_overrideDescription != null)
            {
                ShowStatusItem(_statusData.GetHeader(_value), _overrideDescription, _statusData.colour, _statusData.alwaysShowDescription, null);
                return;
            }
            ShowStatusItem(_statusData.GetHeader(_value), _statusData.GetDescription(_value), _statusData.colour, _statusData.alwaysShowDescription, null);
        }

        public void ShowStatusItemIfNonZero(int _value, StatusData _statusData)
        {
            // Zero shows nothing, but negative values still show.
            if(_value != 0)
            {
                ShowStatusItem(_value, _statusData);
            }
        }

        public void ShowStatusItemRange(int _minValue, int _maxValue, StatusData _statusData)
        {
            // Only a strictly larger max gives a range: min 2 and max 5 put Dev.RangeString(2, 5)
            // in the header. Min 3 and max 3, or a max below the min, fall back to the min alone,
            // shown only if it is non-zero.
            if(_maxValue > _minValue)
            {
                string text = Dev.RangeString(_minValue, _maxValue);
                ShowStatusItem(text, _statusData);
                return;
            }
            ShowStatusItemIfNonZero(_minValue, _statusData);
        }

        public void BeforeShowItem()
        {
            activeStatusItems.SwapActive();
        }

        public void AfterShowItem()
        {
            activeStatusItems.PoolStaleObjects();
        }
    }
}
