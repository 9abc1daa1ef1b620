// Stand-in for the host program's config UI description (PaintDotNet.IndirectUI): a plain
// replacement with only the members that the plugin and example/PastelHost call.
using System.Collections.Generic;

namespace PaintDotNet.IndirectUI
{
    public enum ControlInfoPropertyNames
    {
        DisplayName,
        ControlColors,
        SliderSmallChange,
        SliderLargeChange,
        UpDownIncrement,
        DecimalPlaces,
        WindowTitle,
        WindowHelpContentType,
        WindowHelpContent,
    }

    public enum WindowHelpContentType
    {
        None,
        CustomViaCallback,
    }

    /// <summary>
    /// What the host's dialog shows for each property: control values by property name.
    /// </summary>
    public sealed class ControlInfo
    {
        private readonly Dictionary<(string, ControlInfoPropertyNames), object> values = new Dictionary<(string, ControlInfoPropertyNames), object>();

        public void SetPropertyControlValue(object propertyName, ControlInfoPropertyNames controlPropertyName, object value)
        {
            values[(propertyName.ToString(), controlPropertyName)] = value;
        }

        public object? GetPropertyControlValue(object propertyName, ControlInfoPropertyNames controlPropertyName)
        {
            return values.TryGetValue((propertyName.ToString(), controlPropertyName), out object value) ? value : null;
        }
    }
}
