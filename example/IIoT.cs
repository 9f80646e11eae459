// The host's part for 002: loads the IIoT libraries plug-in, resolves library placeholders through it and asks it
// for its licence metrics of a project built from the command line.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.HostStandIn;
using _3S.ElreVia.LibraryDependencyInspection;
using _3S.ElreVia.LicenseManagement;

namespace ElreVia.Example
{
	/// <summary>The stand-in services that 002 uses, registered with the host's component model.</summary>
	public class IIoTHost
	{
		/// <summary>
		/// Type GUIDs that Create passes to the component model to pick the plug-in's placeholder
		/// resolution class and metric provider class.
		/// </summary>
		public static readonly Guid PlaceholderResolutionGuid = new Guid("36DEFB3E-C9E2-4D9F-A2F8-2501FD3C5A9F");
		public static readonly Guid MetricProviderGuid = new Guid("F3CF5559-2514-4978-9BA7-8BB1BA579F98");

		/// <summary>
		/// Property initializers have already built Engine, Model and Collector when this body
		/// runs, so the project is set on the same Engine that gets registered. The plug-in
		/// assembly is registered after the four services.
		/// </summary>
		public IIoTHost(int projectHandle)
		{
			Engine.PrimaryProject = new Project(projectHandle);
			foreach (var service in new object[] { Engine, Model, Collector, new LibraryLoader() })
			{
				ComponentModel.Singleton.Register(service);
			}
			ComponentModel.Singleton.RegisterPlugIn(typeof(PELTELOR.ElreVia.IIOTLibraries.IIOTLibrariesProperty).Assembly);
		}

		public Engine Engine { get; } = new Engine();

		public ProjectModel Model { get; } = new ProjectModel();

		public LibManCollector Collector { get; } = new LibManCollector();

		/// <summary>
		/// Reads back through Engine, so it gives the handle the constructor was given.
		/// </summary>
		public int ProjectHandle => Engine.PrimaryProject.Handle;

		/// <summary>
		/// Leaves the choice of class to the component model singleton, by type GUID.
		/// </summary>
		public T Create<T>(Guid typeGuid) where T : class => ComponentModel.Singleton.CreateInstance<T>(typeGuid);
	}

	public static partial class Program
	{
		/// <summary>002: resolves each placeholder as the library manager does for placeholders the device leaves open.</summary>
		private static int Resolve(string[] placeholders)
		{
			var host = new IIoTHost(1);
			var resolution = host.Create<ISecondLevelPlaceholderResolution2>(IIoTHost.PlaceholderResolutionGuid);
			foreach (var placeholder in placeholders)
			{
				// Only the placeholder is given; the other inputs are null or Guid.Empty. A null
				// library prints as not resolved.
				var library = resolution.ResolvePlaceholder(null, Guid.Empty, placeholder, null, out var defaultNamespace, out var info);
				Console.WriteLine(library == null
					? $"{placeholder}: not resolved"
					: $"{placeholder}: {library}, namespace {defaultNamespace}, {info}");
			}
			// The count covers every registration the collector received in this run. Only the
			// last one is shown in detail, and its PropertyCreator is called once to build a
			// property.
			Console.WriteLine($"collector received {host.Collector.Registrations.Count} registration(s)");
			var last = host.Collector.Registrations.LastOrDefault();
			if (last != null)
			{
				var property = last.PropertyCreator();
				Console.WriteLine($"last registration: {last.AttributeType.Name} for {last.PlaceholderResolutionInfos.Count()} placeholders; its property creator yields {property.GetType().Name} {{{string.Join("; ", property.PlaceholderResolution.Select(r => r.Key + " = " + r.Value))}}}");
			}
			return 0;
		}

		/// <summary>002: measures one PLC device whose applications are given as "name=library display name,..." (no "=": not compiled).</summary>
		private static int Metrics(string[] applications)
		{
			var host = new IIoTHost(1);
			var device = host.Model.Add(new PlcDevice(host.ProjectHandle, "PLC"));
			// Splitting on the first '=' only keeps any later '=' inside the library list. An
			// argument without '=' gives one piece, so its application is added but not compiled.
			// ToList runs this Select at once, so all applications exist and are compiled before
			// the provider is initialized.
			var apps = applications.Select(a => a.Split(new[] { '=' }, 2)).Select(a =>
			{
				var app = host.Model.Add(new PlcApplication(device, a[0]));
				if (a.Length == 2)
				{
					// The lookbehind splits only at a comma that follows ")" and keeps the ")": "A
					// (1.0), B (2.0)" gives "A (1.0)" and "B (2.0)". Empty pieces are dropped.
					host.Model.Compile(app.ObjectGuid, Regex.Split(a[1], @"(?<=\)),\s*").Where(l => l.Length > 0).ToArray());
				}
				return app;
			}).ToList();

			var provider = host.Create<ILicensedSoftwareMetricProvider2>(IIoTHost.MetricProviderGuid);
			// Initialize comes before any metric is read, with the same project handle and the
			// device's GUID.
			provider.Initialize(host.ProjectHandle, device.ObjectGuid);
			Console.WriteLine($"product {provider.ProductCode}, category {provider.Category.Description}, device {device.Name} with {apps.Count} application(s)");
			PrintMetrics(provider);
			if (apps.Count > 0)
			{
				provider.CodeChanged(apps[0].ObjectGuid, true);
				Console.WriteLine($"after a clean of {apps[0].Name}:");
				PrintMetrics(provider);
			}
			return 0;
		}

		private static void PrintMetrics(ILicensedSoftwareMetricProvider2 provider)
		{
			Console.WriteLine($"Size {provider.Size}, FeatureInUse {provider.FeatureInUse}");
			foreach (var metric in provider.Metrics)
			{
				// Each metric is cast to ILicensedFeature, which throws if a metric does not
				// implement it. A null FeatureInUse prints as unknown.
				var inUse = ((ILicensedFeature)metric).FeatureInUse;
				Console.WriteLine($"  {metric.Description}: {(inUse == null ? "unknown" : inUse.Value ? "uses a listed library" : "uses no listed library")}");
			}
		}
	}
}
