// Host stand-in: the host IDE's project contents (PLC devices, applications and their compile results), kept in memory
// as the example or a test registers them, and served through the object manager, its utilities, the device manager
// and the language-model manager.
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.ElreVia.ApplicationObject;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.ObjectManagerUtilities;

namespace _3S.ElreVia.HostStandIn
{
	/// <summary>An object of a project; it is its own meta object and stub.</summary>
	public class ProjectObject : IObject, IMetaObject, IMetaObjectStub
	{
		public ProjectObject(int projectHandle, string name, ProjectObject parent)
		{
			ProjectHandle = projectHandle;
			Name = name;
			Parent = parent;
		}

		public int ProjectHandle { get; }

		public string Name { get; set; }

		public ProjectObject Parent { get; }

		public Guid ObjectGuid { get; } = Guid.NewGuid();

		public object Object => this;

		public IMetaObject MetaObject => this;
	}

	public class PlcDevice : ProjectObject
	{
		public PlcDevice(int projectHandle, string name) : base(projectHandle, name, null)
		{
		}
	}

	public class PlcApplication : ProjectObject, IApplicationObject
	{
		public PlcApplication(ProjectObject parent, string name) : base(parent.ProjectHandle, name, parent)
		{
		}
	}

	/// <summary>The projects' objects and the applications' compile results, as the host registers them.</summary>
	public class ProjectModel : IObjectManager, IObjectManagerUtilities, IDeviceManager10, ILanguageModelManager
	{
		private readonly List<ProjectObject> _objects = new List<ProjectObject>();
		private readonly Dictionary<Guid, ICompileContext> _compiled = new Dictionary<Guid, ICompileContext>();

		public T Add<T>(T projectObject) where T : ProjectObject
		{
			_objects.Add(projectObject);
			return projectObject;
		}

		/// <summary>Compiles the application: its own code plus one signature from each library (by display name).</summary>
		public void Compile(Guid application, params string[] libraryDisplayNames)
		{
			_compiled[application] = new CompileContext(new[] { new Signature(null) }.Concat(libraryDisplayNames.Select(l => new Signature(l))).ToArray());
		}

		public void Clean(Guid application) => _compiled.Remove(application);

		public bool ExistsObject(int projectHandle, Guid objectGuid) => Find(projectHandle, objectGuid) != null;

		public IMetaObjectStub GetMetaObjectStub(int projectHandle, Guid objectGuid) =>
			Find(projectHandle, objectGuid) ?? throw new ArgumentException($"No object {objectGuid} in project {projectHandle}.");

		public IObject[] GetAllObjects(int projectHandle, Type objectType) =>
			_objects.Where(o => o.ProjectHandle == projectHandle && objectType.IsInstanceOfType(o)).ToArray<IObject>();

		public IMetaObject GetPlcDevice(int projectHandle, Guid objectGuid)
		{
			var current = Find(projectHandle, objectGuid);
			while (current != null && !(current is PlcDevice))
			{
				current = current.Parent;
			}
			return current;
		}

		public ICompileContext GetCompileContext(Guid applicationGuid) => _compiled.TryGetValue(applicationGuid, out var context) ? context : null;

		private ProjectObject Find(int projectHandle, Guid objectGuid) =>
			_objects.FirstOrDefault(o => o.ProjectHandle == projectHandle && o.ObjectGuid == objectGuid);

		private sealed class CompileContext : ICompileContext
		{
			public CompileContext(ISignature[] signatures) => AllSignatures = signatures;

			public IEnumerable<ISignature> AllSignatures { get; }
		}

		private sealed class Signature : ISignature
		{
			public Signature(string libraryPath) => LibraryPath = libraryPath;

			public string LibraryPath { get; }
		}
	}
}
