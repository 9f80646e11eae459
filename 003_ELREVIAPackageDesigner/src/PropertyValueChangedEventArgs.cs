/*
 * Carries the old and new string values of a changed property to event handlers; either may be
 * null.
 */
using System;

namespace ELREVIA.PackageDesigner
{
    public sealed class PropertyValueChangedEventArgs : EventArgs
    {
        public string OldValue { get; }
        public string NewValue { get; }

        public PropertyValueChangedEventArgs(string oldValue, string newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
