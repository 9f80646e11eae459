// Host stand-in: the host IDE's engine with its projects, frame and engine services, as far as the plug-ins use it.
using System;
using System.Collections.Generic;
using System.IO;
using _3S.ElreVia.Core.Views;
using _3S.ElreVia.HostStandIn;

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

		/// <summary>The main window; null in batch mode.</summary>
		IFrame Frame { get; }
	}

	public interface IEngine11 : IEngine
	{
		/// <summary>Shows a progress dialog until the returned callback is finished.</summary>
		IProgressCallback StartLengthyOperation();

		ITemporaryFileService TemporaryFileService { get; }

		IResourceManager ResourceManager { get; }
	}

	public interface IProgressCallback
	{
		bool Abortable { get; set; }

		void NextTask(string taskName);

		void NextTask(string taskName, int itemCount, string itemName);

		void TaskProgress(string item, int steps);

		void Finish();
	}

	public interface ITemporaryFileService
	{
		/// <summary>A folder for temporary files of the given name; it exists when returned.</summary>
		string GetTempFolder(string name);
	}

	public interface IResourceManager
	{
		/// <summary>The string of the given name from the .NET resources of the given type.</summary>
		string GetString(Type type, string name);
	}

	/// <summary>The stand-in's engine: one primary project at a time and the frame, both set by the host.</summary>
	public class Engine : IEngine11, IProjectManager
	{
		public IProjectManager Projects => this;

		public IProject PrimaryProject { get; set; }

		/// <summary>Null (the default) plays batch mode.</summary>
		public IFrame Frame { get; set; }

		/// <summary>Every lengthy operation started so far, the latest last.</summary>
		public List<ProgressCallback> LengthyOperations { get; } = new List<ProgressCallback>();

		public ITemporaryFileService TemporaryFileService { get; } = new TemporaryFileService();

		public IResourceManager ResourceManager { get; } = new ResourceService();

		public IProgressCallback StartLengthyOperation()
		{
			var callback = new ProgressCallback();
			LengthyOperations.Add(callback);
			return callback;
		}
	}

	/// <summary>The stand-in's project: a handle and nothing else.</summary>
	public class Project : IProject
	{
		public Project(int handle) => Handle = handle;

		public int Handle { get; }
	}
}

namespace _3S.ElreVia.HostStandIn
{
	/// <summary>The stand-in's progress dialog: records the tasks it is given and whether it was finished.</summary>
	public class ProgressCallback : _3S.ElreVia.Core.IProgressCallback
	{
		public bool Abortable { get; set; } = true;

		public List<string> Tasks { get; } = new List<string>();

		public bool Finished { get; private set; }

		public void NextTask(string taskName) => Tasks.Add(taskName);

		public void NextTask(string taskName, int itemCount, string itemName) => Tasks.Add($"{taskName} ({itemCount} {itemName})");

		public void TaskProgress(string item, int steps) => Tasks.Add($"  {item} +{steps}");

		public void Finish() => Finished = true;
	}

	/// <summary>The stand-in's temporary files: one folder per name under the system's temp path.</summary>
	public class TemporaryFileService : _3S.ElreVia.Core.ITemporaryFileService
	{
		public string GetTempFolder(string name)
		{
			var folder = Path.Combine(Path.GetTempPath(), "ElreVia", name);
			Directory.CreateDirectory(folder);
			return folder;
		}
	}

	/// <summary>The stand-in's resource access: the .NET resources that belong to the given type.</summary>
	public class ResourceService : _3S.ElreVia.Core.IResourceManager
	{
		private readonly Dictionary<Type, System.Resources.ResourceManager> _managers = new Dictionary<Type, System.Resources.ResourceManager>();

		public string GetString(Type type, string name)
		{
			if (!_managers.TryGetValue(type, out var manager))
			{
				_managers[type] = manager = new System.Resources.ResourceManager(type);
			}
			return manager.GetString(name);
		}
	}
}
