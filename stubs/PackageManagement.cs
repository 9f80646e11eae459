// Host stand-in: the host IDE's package engine, as far as the Package Designer uses it. Signing is not rebuilt: the
// stand-in copies the package unchanged.
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using _3S.ElreVia.PackageManagement;

namespace _3S.ElreVia.PackageManagement
{
	public interface IPackageEngine11
	{
		/// <summary>Writes the signed package to target; without a time stamp authority when tsa is null.</summary>
		void SignPackageFile(string source, string target, X509Certificate2 certificate, string timeStampAuthority);
	}
}

namespace _3S.ElreVia.HostStandIn
{
	public class PackageEngine : IPackageEngine11
	{
		/// <summary>Every signing so far: "target, certificate subject, time stamp authority (or none)".</summary>
		public List<string> Signings { get; } = new List<string>();

		public void SignPackageFile(string source, string target, X509Certificate2 certificate, string timeStampAuthority)
		{
			File.Copy(source, target, true);
			Signings.Add($"{target}, {certificate.Subject}, {timeStampAuthority ?? "none"}");
		}
	}
}
