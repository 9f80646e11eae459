// Host stand-in: a plain device-description builder that records what a device plug-in gives it.
using System.Collections.Generic;
using _3S.ElreVia.DeviceObject.DeviceDescriptionBuilder;

namespace _3S.ElreVia.HostStandIn
{
	/// <summary>An element value: its name and either a text or a nested value type.</summary>
	public class BuilderElementValue : IBuilderElementValue
	{
		public BuilderElementValue(string name, string text, IBuilderValueType valueType)
		{
			Name = name;
			Text = text;
			ValueType = valueType;
		}

		public string Name { get; }

		public string Text { get; }

		public IBuilderValueType ValueType { get; }
	}

	/// <summary>A value type that records its element values in the order they are added.</summary>
	public class BuilderValueType : IBuilderValueType2
	{
		public BuilderValueType(string name) => Name = name;

		public string Name { get; }

		public List<BuilderElementValue> Elements { get; } = new List<BuilderElementValue>();

		public IBuilderElementValue AddElementValue(string stName, string stValue) => Add(new BuilderElementValue(stName, stValue, null));

		public IBuilderElementValue AddElementValue(string stName, IBuilderValueType valueType) => Add(new BuilderElementValue(stName, null, valueType));

		private IBuilderElementValue Add(BuilderElementValue value)
		{
			Elements.Add(value);
			return value;
		}
	}

	/// <summary>A list of module names.</summary>
	public class BuilderModuleList : IBuilderModuleList
	{
		public List<string> Modules { get; } = new List<string>();
	}

	/// <summary>A variable adapter that records its maximum count and its module list.</summary>
	public class BuilderVarAdapter : IBuilderVarAdapter2
	{
		public int? Max { get; private set; }

		public IBuilderModuleList ModuleList { get; private set; }

		public void SetMax(int nMax) => Max = nMax;

		public void SetModuleList(IBuilderModuleList moduleList) => ModuleList = moduleList;
	}
}
