using System.Collections.Generic;
using UnityEngine;

namespace Carbon.Core.Unity
{
    public static class CarbonHelper
    {
        /// <summary>
        /// One button of a radio group: a toggle that is on while value is the selected one.
        /// Returns true when it is clicked, whether or not it was already on.
        /// </summary>
        public static bool HorizontalRadioButtonGroup<T>(T value, T selected, string label)
        {
            bool isOn = EqualityComparer<T>.Default.Equals(value, selected);
            return GUILayout.Toggle(isOn, label) != isOn;
        }
    }
}
