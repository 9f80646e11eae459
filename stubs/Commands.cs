// Host stand-in: the host IDE's commands, as far as the plug-ins use them.
using System;
using System.Drawing;

namespace _3S.ElreVia.Core.Commands
{
	/// <summary>A command of the host's menus and toolbars, also callable in batch mode.</summary>
	public interface IStandardCommand
	{
		Guid Category { get; }

		string Name { get; }

		string Description { get; }

		string ToolTipText { get; }

		Icon SmallIcon { get; }

		Icon LargeIcon { get; }

		bool Enabled { get; }

		/// <summary>The words that call the command in batch mode.</summary>
		string[] BatchCommand { get; }

		bool IsVisible(bool contextMenu);

		string[] CreateBatchArguments();

		void ExecuteBatch(string[] arguments);

		void AddedToUI();

		void RemovedFromUI();
	}

	public class BatchTooManyArgumentsException : Exception
	{
		public BatchTooManyArgumentsException(string[] command, int given, int expected)
			: base($"'{string.Join(" ", command)}' takes {expected} argument(s), {given} given.")
		{
		}
	}

	public class BatchInteractiveException : Exception
	{
		public BatchInteractiveException(string[] command)
			: base($"'{string.Join(" ", command)}' needs the interactive user interface.")
		{
		}
	}
}
