// Host stand-in: the host IDE's engine with its projects, as far as the plug-ins use it.
using System;

namespace _3S.ElreVia.Core
{
	/// <summary>The host's main window, as a native handle.</summary>
	public interface IWinFormWrapper
	{
		IntPtr Handle { get; }
	}

	public interface IProject
	{
		int Handle { get; }
	}

	public interface IProjectManager
	{
		IProject PrimaryProject { get; }
	}

	public interface IEngine
	{
		IProjectManager Projects { get; }
	}

	/// <summary>The stand-in's engine: one primary project at a time, set by the host.</summary>
	public class Engine : IEngine, IProjectManager
	{
		public IProjectManager Projects => this;

		public IProject PrimaryProject { get; set; }
	}

	/// <summary>The stand-in's project: a handle and nothing else.</summary>
	public class Project : IProject
	{
		public Project(int handle) => Handle = handle;

		public int Handle { get; }
	}
}
