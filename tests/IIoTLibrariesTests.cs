using System;
using System.Linq;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.HostStandIn;
using _3S.ElreVia.LibraryDependencyInspection;
using _3S.ElreVia.LicenseManagement;
using ElreVia.Example;
using PELTELOR.ElreVia.IIOTLibraries;
using Xunit;

namespace ElreVia.Tests
{
	/// <summary>002 as the host uses it: placeholder resolution and licence metrics, found by type GUID.</summary>
	public class IIoTLibrariesTests
	{
		private readonly IIoTHost _host;
		private readonly ISecondLevelPlaceholderResolution2 _resolution;

		public IIoTLibrariesTests()
		{
			ComponentModel.Singleton.Clear();
			_host = new IIoTHost(7);
			// Placeholder resolution is created once per test, while Measure creates a new metric
			// provider on each call.
			_resolution = _host.Create<ISecondLevelPlaceholderResolution2>(IIoTHost.PlaceholderResolutionGuid);
		}

		/// <summary>
		/// Resolves, discards the results and returns the registration that resolution left with
		/// the collector, the last one so far.
		/// </summary>
		private ILibraryDependencyInspectionPlaceholderResolutionInfo ResolveAndGetRegistration(string placeholder)
		{
			_resolution.ResolvePlaceholder(null, Guid.Empty, placeholder, null, out _, out _);
			return _host.Collector.Registrations.Last();
		}

		[Fact]
		public void ListedPlaceholderResolvesAndRegistersItsProperty()
		{
			// The fourth argument is a default library, but the listed placeholder resolves to its
			// own library, with a namespace and an info text naming the assembly version.
			var library = _resolution.ResolvePlaceholder(null, Guid.Empty, "MQTT_Client_SL", "Default, 1.0 (X)", out var ns, out var info);

			Assert.Equal("MQTT Client SL, 1.13.0.0 (ELREVIA)", library);
			Assert.Equal("MQTT", ns);
			Assert.Equal("using " + typeof(IIOTLibrariesProperty).Assembly.GetName().Version, info);
			var registration = Assert.Single(_host.Collector.Registrations);
			Assert.Equal(typeof(IIOTLibrariesProperty), registration.AttributeType);
			// The registration carries the whole placeholder list of 16 entries, while the
			// property it creates holds only the resolved placeholder.
			Assert.Equal(16, registration.PlaceholderResolutionInfos.Count());
			var property = Assert.IsType<IIOTLibrariesProperty>(registration.PropertyCreator());
			Assert.Equal("MQTT_Client_SL", Assert.Single(property.PlaceholderResolution).Key);
			Assert.Equal(library, property.PlaceholderResolution["MQTT_Client_SL"]);
		}

		/// <summary>
		/// Matching is case-sensitive, so the lowercase name fails just like null, and a failed
		/// resolution registers nothing.
		/// </summary>
		[Theory]
		[InlineData("mqtt_client_sl")]
		[InlineData(null)]
		public void UnlistedPlaceholderIsNotResolved(string? placeholder)
		{
			var library = _resolution.ResolvePlaceholder(null, Guid.Empty, placeholder, null, out var ns, out var info);

			Assert.Null(library);
			Assert.Null(ns);
			Assert.Null(info);
			Assert.Empty(_host.Collector.Registrations);
		}

		[Fact]
		public void EveryResolutionRegistersAgainWithTheSamePlaceholderList()
		{
			var first = ResolveAndGetRegistration("Web_Client_SL");
			// This overload has no info out parameter and resolves the same way.
			Assert.Equal("Web Client SL, 1.13.0.0 (ELREVIA)", _resolution.ResolvePlaceholder(null, Guid.Empty, "Web_Client_SL", null, out var ns));

			Assert.Equal("WEB_CLIENT", ns);
			Assert.Equal(2, _host.Collector.Registrations.Count);
			// Assert.Same shows that both registrations share one placeholder list instead of each
			// building its own.
			Assert.Same(first.PlaceholderResolutionInfos, _host.Collector.Registrations[1].PlaceholderResolutionInfos);
		}

		[Fact]
		public void PropertySetsAndRemovesResolutions()
		{
			var property = ResolveAndGetRegistration("CSV_Utility_SL").PropertyCreator();

			property.SetNewResolution("XML_Utility_SL", "XML Utility SL, 1.13.0.0 (ELREVIA)");
			// Setting a placeholder that already has a resolution throws instead of replacing it,
			// and removing an unknown placeholder is ignored.
			Assert.Throws<ArgumentException>(() => property.SetNewResolution("XML_Utility_SL", "other"));
			property.RemoveResolution("CSV_Utility_SL");
			property.RemoveResolution("NoSuch");

			Assert.Equal("XML Utility SL, 1.13.0.0 (ELREVIA)", Assert.Single(property.PlaceholderResolution).Value);
		}

		[Fact]
		public void ResolutionFormatsOnlyAsGeneral()
		{
			// The info for OpenWeatherClient comes from the list registered while resolving a
			// different placeholder.
			var info = ResolveAndGetRegistration("SNTP_Service_SL").PlaceholderResolutionInfos.Single(i => i.Placeholder == "OpenWeatherClient").ResolutionInfo;
			var formattable = Assert.IsAssignableFrom<IFormattable>(info);

			Assert.Equal("OpenWeather Client SL, 1.12.0.0 (ELREVIA)", info.ToString());
			// G, g, empty and null formats all give the general form, and any other format, such
			// as N, throws FormatException.
			Assert.All(new[] { "G", "g", "", null }, f => Assert.Equal(info.ToString(), formattable.ToString(f, null)));
			Assert.Throws<FormatException>(() => formattable.ToString("N", null));
		}

		/// <summary>
		/// App(device, "Main") passes an empty array, which still compiles with no libraries, while
		/// an explicit null leaves the application uncompiled.
		/// </summary>
		private PlcApplication App(PlcDevice device, string name, params string[] libraries)
		{
			var app = _host.Model.Add(new PlcApplication(device, name));
			if (libraries != null)
			{
				_host.Model.Compile(app.ObjectGuid, libraries);
			}
			return app;
		}

		private ILicensedSoftwareMetricProvider2 Measure(PlcDevice device)
		{
			// Initialised for the project and this device only, so it sees only that device's
			// applications.
			var provider = _host.Create<ILicensedSoftwareMetricProvider2>(IIoTHost.MetricProviderGuid);
			provider.Initialize(_host.ProjectHandle, device.ObjectGuid);
			return provider;
		}

		/// <summary>
		/// For example "1 True: Main=True, Idle=?": size, overall flag, then each metric's
		/// description and its in-use flag, with ? where it is unknown.
		/// </summary>
		private static string Usage(ILicensedSoftwareMetricProvider2 provider) =>
			$"{provider.Size} {provider.FeatureInUse}: " + string.Join(", ", provider.Metrics.Select(m => m.Description + "=" + (((ILicensedFeature)m).FeatureInUse?.ToString() ?? "?")));

		[Fact]
		public void ApplicationUsingAListedLibraryIgnoringCaseAndVersionCounts()
		{
			var device = _host.Model.Add(new PlcDevice(_host.ProjectHandle, "PLC"));
			// The second library matches a listed one despite lowercase spelling and another
			// version, so Main counts; Idle was never compiled and reads as unknown.
			App(device, "Main", "Util, 3.5.0.0 (System)", "mqtt client sl, 9.9.9.9 (elrevia)");
			App(device, "Idle", null);

			Assert.Equal("1 True: Main=True, Idle=?", Usage(Measure(device)));
		}

		[Fact]
		public void LibrariesThatAreNotListedDoNotCount()
		{
			var device = _host.Model.Add(new PlcDevice(_host.ProjectHandle, "PLC"));
			// A listed name with another value in parentheses, and a bare name with no version,
			// both count as unlisted.
			App(device, "Main", "MQTT Client SL, 1.13.0.0 (Other)", "MQTT Client SL", "Util, 3.5.0.0 (System)");

			Assert.Equal("0 False: Main=False", Usage(Measure(device)));
		}

		[Fact]
		public void ApplicationOfAnotherDeviceDoesNotCount()
		{
			var device = _host.Model.Add(new PlcDevice(_host.ProjectHandle, "PLC"));
			var other = _host.Model.Add(new PlcDevice(_host.ProjectHandle, "Other PLC"));
			App(device, "Main");
			App(other, "Remote", "MQTT Client SL, 1.13.0.0 (ELREVIA)");

			// Only Main belongs to the measured device, so the listed library in Remote on the
			// other device is ignored.
			Assert.Equal("0 False: Main=False", Usage(Measure(device)));
		}

		[Fact]
		public void CleanMakesUsageUnknownUntilTheNextBuild()
		{
			var device = _host.Model.Add(new PlcDevice(_host.ProjectHandle, "PLC"));
			var app = App(device, "Main", "JSON Utilities SL, 1.13.0.0 (ELREVIA)");
			var provider = Measure(device);

			// After a clean followed by CodeChanged with true, Main's use becomes unknown and the
			// size drops to 0; compiling again and calling CodeChanged with false restores both.
			_host.Model.Clean(app.ObjectGuid);
			provider.CodeChanged(app.ObjectGuid, true);
			Assert.Equal("0 False: Main=?", Usage(provider));

			_host.Model.Compile(app.ObjectGuid, "JSON Utilities SL, 1.13.0.0 (ELREVIA)");
			provider.CodeChanged(app.ObjectGuid, false);
			Assert.Equal("1 True: Main=True", Usage(provider));
		}
	}
}
