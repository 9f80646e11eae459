// Host stand-in: the host IDE's message service (dialogs) and message storage (the message view), as far as the
// plug-ins use them. The stand-in prints what a dialog would show and keeps the stored messages in memory.
using System;
using System.Collections.Generic;
using System.Drawing;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;

namespace _3S.ElreVia.Core
{
	public enum PromptChoice
	{
		OKCancel,
		YesNo,
		YesNoCancel,
	}

	public enum PromptResult
	{
		Yes,
		No,
		Cancel,
	}

	/// <summary>Dialogs; each message has a key under which the user may hide it.</summary>
	public interface IMessageServiceWithKeys
	{
		void Error(string message, string messageKey, params object[] args);

		void Warning(string message, string messageKey, params object[] args);

		void Information(string message, string messageKey, params object[] args);

		PromptResult Prompt(string message, PromptChoice choice, PromptResult defaultResult, string messageKey, params object[] args);

		/// <summary>A prompt with a "do not show this again" box.</summary>
		PromptResult Prompt(string message, PromptChoice choice, PromptResult defaultResult, string dontShowAgainText, string dontShowAgainKey, string messageKey, params object[] args);
	}

	public interface IMessageServiceWithKeys2 : IMessageServiceWithKeys
	{
	}
}

namespace _3S.ElreVia.Core.Messages
{
	public enum Severity
	{
		Information,
		Warning,
		Error,
		FatalError,
	}

	/// <summary>One entry of the message view.</summary>
	public interface IMessage
	{
		string Text { get; }

		Severity Severity { get; }

		int ProjectHandle { get; }

		Guid ObjectGuid { get; }

		long Position { get; }

		short PositionOffset { get; }

		short Length { get; }
	}

	/// <summary>A tab of the message view.</summary>
	public interface IMessageCategory
	{
		string Text { get; }

		Icon Icon { get; }
	}

	public interface IMessageStorage
	{
		void ClearMessages(IMessageCategory category);

		void AddMessage(IMessageCategory category, IMessage message);
	}
}

namespace _3S.ElreVia.HostStandIn
{
	/// <summary>
	/// The stand-in's message service: prints each message, and answers a prompt with the next answer a test queued,
	/// else with the default the caller gave.
	/// </summary>
	public class MessageService : IMessageServiceWithKeys2
	{
		/// <summary>Everything shown so far, one line each ("Error: ...", "Prompt: ... -> Yes").</summary>
		public List<string> Lines { get; } = new List<string>();

		public Queue<PromptResult> Answers { get; } = new Queue<PromptResult>();

		public void Error(string message, string messageKey, params object[] args) => Show("Error", message, args);

		public void Warning(string message, string messageKey, params object[] args) => Show("Warning", message, args);

		public void Information(string message, string messageKey, params object[] args) => Show("Information", message, args);

		public PromptResult Prompt(string message, PromptChoice choice, PromptResult defaultResult, string messageKey, params object[] args)
		{
			var answer = Answers.Count > 0 ? Answers.Dequeue() : defaultResult;
			Show("Prompt", message + " -> " + answer, args);
			return answer;
		}

		public PromptResult Prompt(string message, PromptChoice choice, PromptResult defaultResult, string dontShowAgainText, string dontShowAgainKey, string messageKey, params object[] args) =>
			Prompt(message, choice, defaultResult, messageKey, args);

		private void Show(string kind, string message, object[] args)
		{
			var line = kind + ": " + (args == null || args.Length == 0 ? message : string.Format(message, args));
			Lines.Add(line);
			Console.WriteLine(line);
		}
	}

	/// <summary>The stand-in's message view: the messages of each category, in the order they came. Categories are told apart by their type.</summary>
	public class MessageStorage : IMessageStorage
	{
		private readonly Dictionary<Type, List<IMessage>> _messages = new Dictionary<Type, List<IMessage>>();

		public void ClearMessages(IMessageCategory category) => _messages.Remove(category.GetType());

		public void AddMessage(IMessageCategory category, IMessage message) => GetList(category).Add(message);

		public IReadOnlyList<IMessage> GetMessages(IMessageCategory category) => GetList(category);

		private List<IMessage> GetList(IMessageCategory category)
		{
			if (!_messages.TryGetValue(category.GetType(), out var list))
			{
				_messages[category.GetType()] = list = new List<IMessage>();
			}
			return list;
		}
	}
}
