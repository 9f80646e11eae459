// The host's part: registers the stand-in services, loads the plug-ins and runs one command.
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using _3S.ElreVia.HostStandIn;

namespace ElreVia.Example
{
	public static partial class Program
	{
		/// <summary>
		/// Dispatches on the first argument and passes the rest to the handler. The match is
		/// case-sensitive because the dictionary uses the default comparer. A missing or unknown
		/// name prints usage and returns 2.
		/// </summary>
		public static int Main(string[] args)
		{
			var commands = new Dictionary<string, Func<string[], int>>
			{
				["devdesc"] = DevDesc,
				["resolve"] = Resolve,
				["metrics"] = Metrics,
				["batch"] = Batch,
			};
			if (args.Length == 0 || !commands.TryGetValue(args[0], out var command))
			{
				Console.Error.WriteLine("usage: ElreVia.Example.exe <" + string.Join("|", commands.Keys) + "> [arguments...]");
				return 2;
			}
			return command(args.Skip(1).ToArray());
		}

		/// <summary>001: a device plug-in fills the host's device-description builder and takes custom parameters.</summary>
		private static int DevDesc(string[] args)
		{
			// Range becomes a nested value type of Channel, so Channel holds one text element and
			// one value-type element.
			var nested = new BuilderValueType("Range");
			nested.AddElementValue("Min", "0");
			nested.AddElementValue("Max", "100");
			IBuilderValueType2 valueType = new BuilderValueType("Channel");
			valueType.AddElementValue("Name", "Input1");
			valueType.AddElementValue("Range", nested);
			var moduleList = new BuilderModuleList();
			moduleList.Modules.AddRange(new[] { "DI16", "AO4" });
			// The adapter is driven through its interface and cast back to BuilderVarAdapter below
			// to read what it recorded.
			IBuilderVarAdapter2 adapter = new BuilderVarAdapter();
			adapter.SetMax(8);
			adapter.SetModuleList(moduleList);

			foreach (var element in ((BuilderValueType)valueType).Elements)
			{
				// For the nested Range this prints "element Range = value type Range {Min=0,
				// Max=100}"; text elements print quoted.
				Console.WriteLine(element.ValueType is BuilderValueType inner
					? $"element {element.Name} = value type {inner.Name} {{{string.Join(", ", inner.Elements.Select(e => e.Name + "=" + e.Text))}}}"
					: $"element {element.Name} = \"{element.Text}\"");
			}
			var recorded = (BuilderVarAdapter)adapter;
			Console.WriteLine($"adapter max = {recorded.Max}, modules = {string.Join(", ", ((BuilderModuleList)recorded.ModuleList).Modules)}");

			ICustomParametersReceiver receiver = new DeviceParameters();
			// Both values are non-empty, so DeviceParameters returns true.
			var accepted = receiver.ApplyCustomParameters(new Dictionary<string, string> { ["CycleTime"] = "10ms", ["Watchdog"] = "on" });
			Console.WriteLine($"receiver returned {accepted}");

			// Lists every TaskSpec member with its numeric value.
			foreach (TaskSpec spec in Enum.GetValues(typeof(TaskSpec)))
			{
				Console.WriteLine($"TaskSpec {spec} = {(int)spec}");
			}
			return 0;
		}
	}

	/// <summary>The device plug-in's part: keeps the custom parameters it is given and accepts them when each has a value.</summary>
	internal class DeviceParameters : ICustomParametersReceiver
	{
		public bool ApplyCustomParameters(Dictionary<string, string> parameterMap)
		{
			foreach (var parameter in parameterMap)
			{
				Console.WriteLine($"receiver got {parameter.Key} = {parameter.Value}");
			}
			// An empty map or any null or empty value gives false: {"CycleTime": "10ms",
			// "Watchdog": ""} gives false.
			return parameterMap.Count > 0 && parameterMap.Values.All(v => !string.IsNullOrEmpty(v));
		}
	}
}
