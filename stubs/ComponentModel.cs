// Host stand-in: the host IDE's dependency injection. The host (the example program, or a test) registers
// service instances and plug-in types here; InjectDependencies fills a plug-in's attributed properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using _3S.ElreVia.Core.Components;

namespace _3S.ElreVia.Core.ComponentModel
{
	public interface IDependencyInjectable
	{
		void InjectionComplete();
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class InjectSingleInstanceAttribute : Attribute
	{
		public bool Shared { get; set; }

		public bool Optional { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class InjectMultipleInstancesAttribute : Attribute
	{
		public bool Optional { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class InjectAnyInstanceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class InjectFrameFormAttribute : Attribute
	{
	}

	public interface ISharedSingleInstanceProvider<T>
	{
		T Value { get; }
	}

	public interface ISingleInstanceProvider<T>
	{
		T Create();
	}

	public interface IMultipleInstancesProvider<T>
	{
		IEnumerable<T> Create();
	}

	public interface IAnyInstanceProvider<T>
	{
		T TryCreate(Guid typeGuid);
	}

	public interface IWinFormWrapperProxy
	{
		IWinFormWrapper FrameForm { get; }
	}

	public class ComponentModel
	{
		private readonly List<object> _instances = new List<object>();
		private readonly List<Type> _types = new List<Type>();

		public static ComponentModel Singleton { get; } = new ComponentModel();

		/// <summary>The main window of the host; null in batch mode.</summary>
		public IWinFormWrapper FrameForm { get; set; }

		/// <summary>Registers a service instance; a later registration of the same service wins.</summary>
		public void Register(object instance) => _instances.Insert(0, instance);

		/// <summary>Registers a plug-in type, created anew for each non-shared request.</summary>
		public void RegisterType(Type type) => _types.Insert(0, type);

		/// <summary>Registers every class of the assembly that carries a [TypeGuid], as the host does on loading a plug-in.</summary>
		public void RegisterPlugIn(Assembly assembly)
		{
			foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.GetCustomAttribute<TypeGuidAttribute>() != null))
			{
				RegisterType(type);
			}
		}

		/// <summary>Forgets every registration.</summary>
		public void Clear()
		{
			_instances.Clear();
			_types.Clear();
			FrameForm = null;
		}

		/// <summary>Creates the registered type with this type GUID that implements T, or null.</summary>
		public T CreateInstance<T>(Guid typeGuid) where T : class
		{
			var type = _types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && t.GetCustomAttribute<TypeGuidAttribute>()?.Guid == typeGuid);
			return type == null ? null : (T)Activator.CreateInstance(type, true);
		}

		/// <summary>Creates every registered type that implements T.</summary>
		public IEnumerable<T> CreateInstances<T>() where T : class
		{
			return _types.Where(typeof(T).IsAssignableFrom).Select(t => (T)Activator.CreateInstance(t, true)).ToList();
		}

		public void InjectDependencies(object target, Type type)
		{
			foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				var provided = Provide(property);
				if (provided != null)
				{
					property.SetValue(target, provided);
				}
			}
			(target as IDependencyInjectable)?.InjectionComplete();
		}

		private object Provide(PropertyInfo property)
		{
			if (property.GetCustomAttribute<InjectFrameFormAttribute>() != null)
			{
				return FrameForm == null ? null : new FrameFormProxy(FrameForm);
			}
			if (!property.PropertyType.IsGenericType)
			{
				return null;
			}
			var service = property.PropertyType.GetGenericArguments()[0];
			var single = property.GetCustomAttribute<InjectSingleInstanceAttribute>();
			Type provider;
			if (single != null)
			{
				provider = single.Shared ? typeof(SharedProvider<>) : typeof(SingleProvider<>);
			}
			else if (property.GetCustomAttribute<InjectMultipleInstancesAttribute>() != null)
			{
				provider = typeof(MultipleProvider<>);
			}
			else if (property.GetCustomAttribute<InjectAnyInstanceAttribute>() != null)
			{
				provider = typeof(AnyProvider<>);
			}
			else
			{
				return null;
			}
			return Activator.CreateInstance(provider.MakeGenericType(service), this, single?.Optional ?? false);
		}

		private object FindInstance(Type service, bool optional)
		{
			var instance = _instances.FirstOrDefault(service.IsInstanceOfType);
			if (instance == null && !optional)
			{
				throw new InvalidOperationException($"No service {service.FullName} is registered with the host.");
			}
			return instance;
		}

		private sealed class FrameFormProxy : IWinFormWrapperProxy
		{
			public FrameFormProxy(IWinFormWrapper frameForm) => FrameForm = frameForm;

			public IWinFormWrapper FrameForm { get; }
		}

		private sealed class SharedProvider<T> : ISharedSingleInstanceProvider<T>
		{
			private readonly ComponentModel _model;
			private readonly bool _optional;

			public SharedProvider(ComponentModel model, bool optional)
			{
				_model = model;
				_optional = optional;
			}

			public T Value => (T)_model.FindInstance(typeof(T), _optional);
		}

		private sealed class SingleProvider<T> : ISingleInstanceProvider<T> where T : class
		{
			private readonly ComponentModel _model;

			public SingleProvider(ComponentModel model, bool optional) => _model = model;

			public T Create()
			{
				var type = _model._types.FirstOrDefault(typeof(T).IsAssignableFrom)
					?? throw new InvalidOperationException($"No type implementing {typeof(T).FullName} is registered with the host.");
				return (T)Activator.CreateInstance(type, true);
			}
		}

		private sealed class MultipleProvider<T> : IMultipleInstancesProvider<T> where T : class
		{
			private readonly ComponentModel _model;

			public MultipleProvider(ComponentModel model, bool optional) => _model = model;

			public IEnumerable<T> Create() => _model._instances.OfType<T>().Concat(_model.CreateInstances<T>()).ToList();
		}

		private sealed class AnyProvider<T> : IAnyInstanceProvider<T> where T : class
		{
			private readonly ComponentModel _model;

			public AnyProvider(ComponentModel model, bool optional) => _model = model;

			public T TryCreate(Guid typeGuid) => _model.CreateInstance<T>(typeGuid);
		}
	}
}
