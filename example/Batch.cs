// The host's part in batch mode: finds the plug-ins' standard commands by their [TypeGuid], picks the one whose batch
// words lead the command line and runs it with the remaining words. There is no frame in batch mode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Commands;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.HostStandIn;

namespace ElreVia.Example
{
	public static partial class Program
	{
		/// <summary>Runs the standard command whose batch words lead the given words, with the words after them.</summary>
		private static int Batch(string[] words)
		{
			ComponentModel.Singleton.Register(new Engine());
			ComponentModel.Singleton.Register(new MessageService());
			var plugIns = new[] { typeof(PELTELOR.ElreVia.IIOTLibraries.IIOTLibrariesProperty).Assembly, typeof(ELREVIA.PackageDesigner.PackageDesignerViewModel).Assembly };
			foreach (var type in plugIns.SelectMany(LoadableTypes).Where(t => IsClassOf<IStandardCommand>(t) && t.IsDefined(typeof(TypeGuidAttribute), false)))
			{
				ComponentModel.Singleton.RegisterType(type);
			}

			var commands = ComponentModel.Singleton.CreateInstances<IStandardCommand>();
			var command = commands.FirstOrDefault(c => c.BatchCommand.Length <= words.Length && c.BatchCommand.SequenceEqual(words.Take(c.BatchCommand.Length)));
			if (command == null)
			{
				Console.Error.WriteLine("no batch command '" + string.Join(" ", words) + "'; known: " + string.Join(", ", commands.Select(c => string.Join(" ", c.BatchCommand))));
				return 2;
			}
			Console.WriteLine($"{string.Join(" ", command.BatchCommand)}: {command.Name} ({command.GetType().FullName})");
			try
			{
				command.ExecuteBatch(words.Skip(command.BatchCommand.Length).ToArray());
				Console.WriteLine("done");
				return 0;
			}
			catch (Exception ex)
			{
				Console.WriteLine($"{ex.GetType().Name}: {ex.Message}");
				return 1;
			}
		}

		/// <summary>The assembly's types that load here; those built on WPF do not, under Mono.</summary>
		private static IEnumerable<Type> LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				return ex.Types.Where(t => t != null);
			}
		}

		private static bool IsClassOf<T>(Type type)
		{
			try
			{
				return type.IsClass && !type.IsAbstract && typeof(T).IsAssignableFrom(type);
			}
			catch (TypeLoadException)
			{
				return false;
			}
		}
	}
}
