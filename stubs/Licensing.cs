// Host stand-in: the host IDE's licence management interfaces, as far as the plug-ins use them.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace _3S.ElreVia.LicenseManagement
{
	/// <summary>Something whose use a licence covers; null means unknown.</summary>
	public interface ILicensedFeature
	{
		bool? FeatureInUse { get; }
	}

	public interface ILicensedSoftwareMetricsCategory
	{
		string Description { get; }

		Icon Icon { get; }

		int SortOrder { get; }
	}

	/// <summary>One measured item, e.g. one application.</summary>
	public interface ILicensedSoftwareMetric
	{
		Icon Icon { get; }

		string Description { get; }

		ulong? Size { get; }

		string Unit { get; }

		Guid ObjectGuid { get; }

		IEnumerable<ILicensedSoftwareMetric> SubMetrics { get; }
	}

	/// <summary>A plug-in that measures how much of a licensed product one device uses.</summary>
	public interface ILicensedSoftwareMetricProvider
	{
		uint ProductCode { get; }

		string Description { get; }

		ILicensedSoftwareMetricsCategory Category { get; }

		ulong Size { get; }

		string Unit { get; }

		IEnumerable<ILicensedSoftwareMetric> Metrics { get; }

		IEnumerable<Type> RelevantObjectTypes { get; }

		Icon Icon { get; }

		int SortOrder { get; }

		ILicensedSoftwareMetricProvider Duplicate();

		void Initialize(int projectHandle, Guid deviceGuid);

		void CodeChanged(Guid applicationGuid, bool clean);

		string GetMetricSizeToolTipText(bool childNode);

		bool IsRelevantObject(int projectHandle, Guid objectGuid, Guid deviceGuid);

		bool ObjectAdded(Guid objectGuid, Guid parentGuid);

		bool ObjectModified(Guid objectGuid);

		bool ObjectRemoved(Guid objectGuid);

		bool ObjectRenamed(Guid objectGuid);
	}

	public interface ILicensedSoftwareMetricProvider2 : ILicensedSoftwareMetricProvider
	{
		bool? FeatureInUse { get; }

		bool Available { get; }

		string UnitLicenseLimit { get; }

		double ConversionFactor { get; }

		bool SupportsObjectModified { get; }
	}
}
