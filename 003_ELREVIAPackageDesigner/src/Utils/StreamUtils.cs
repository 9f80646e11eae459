/*
 * Copies a stream from its current position into a file opened with FileMode.Create, in 4096-byte
 * chunks until Read returns 0; the source stream is not disposed.
 */
using System.IO;
using _3S.ElreVia.Utilities;

namespace ELREVIA.PackageDesigner.Utils
{
	public static class StreamUtils
	{
		private const int BUFFERSIZE = 4096;

		#region Public Methods
		
		public static void SaveStreamToFile(this Stream source, string stFilename)
		{
			using (var fs = new AuthFileStream(stFilename, FileMode.Create, FileAccess.Write))
			{
				int readBytes = 0;
				byte[] bytes = new byte[BUFFERSIZE];
				while ((readBytes = source.Read(bytes, 0, BUFFERSIZE)) != 0)
				{
					fs.Write(bytes, 0, readBytes);
				}
			}
		}

		#endregion
	}
}
