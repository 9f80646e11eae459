/*
 * Exposes a nullable enum value as a selection whose choices are the names of every item of T,
 * keeping Data and the string Value in step.
 */
using System;
using System.Linq;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
	public sealed class EnumProperty<T> : SelectionPropertyValue where T : struct, Enum
    {
		#region Constructor

		public EnumProperty(string name, string description, bool required, bool serializable, string serializationName, T? defaultValue = null)
			: base(name, description, required, serializable, serializationName, defaultValue?.ToString(), EnumExtensions.GetAllItems<T>().Select(e => e.ToString()).ToArray())
		{
			Data = defaultValue;
		}

		#endregion

		#region Properties

		private T? _data;
		public T? Data
		{
			get => _data;
			set
			{
				SetProperty(ref _data, value);
				// Value is derived from Data, so its change is raised on every set.
				OnPropertyChanged(nameof(Value));
			}
		}

		public override string Value
		{
			get => _data?.ToString();
			// Text that does not parse to T sets Data to null instead of keeping the previous
			// value.
			set => Data = TryParse(value, out var v) ? v : null;
		}

		#endregion

		#region Methods

		private bool TryParse(string input, out T? result)
		{
			result = Enum.TryParse<T>(input, out var value) ? value : null;
			return result.HasValue;
		}
        #endregion
    }
}
