// Host stand-in: the host IDE's file and collection helpers (_3S.ElreVia.Utilities), as small working replacements
// on System.IO and the BCL collections. The host's long-path and access-rights handling is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace _3S.ElreVia.Utilities
{
	public static class AuthFile
	{
		public static bool Exists(string path) => File.Exists(path);

		public static void Copy(string source, string target) => File.Copy(source, target);

		public static void Copy(string source, string target, bool overwrite) => File.Copy(source, target, overwrite);

		public static void Delete(string path) => File.Delete(path);

		public static FileAttributes GetAttributes(string path) => File.GetAttributes(path);

		public static void SetAttributes(string path, FileAttributes attributes) => File.SetAttributes(path, attributes);

		public static FileStream Create(string path) => File.Create(path);

		public static FileStream OpenRead(string path) => File.OpenRead(path);
	}

	public class AuthFileStream : FileStream
	{
		public AuthFileStream(string path, FileMode mode, FileAccess access)
			: base(path, mode, access)
		{
		}
	}

	public static class LongPathFile
	{
		public static bool Exists(string path) => File.Exists(path);

		public static void Move(string source, string target) => File.Move(source, target);

		/// <summary>Deletes the file if it is there; true if it is gone afterwards. Never throws.</summary>
		public static bool SafeDeleteFile(string path)
		{
			try
			{
				File.Delete(path);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
			{
			}
			return !File.Exists(path);
		}
	}

	public static class LongPathDirectory
	{
		/// <summary>Creates the directory; its missing parents too only when createWithSubDir is true.</summary>
		public static void CreateDirectory(string path, bool createWithSubDir)
		{
			var parent = Path.GetDirectoryName(Path.GetFullPath(path));
			if (!createWithSubDir && parent != null && !Directory.Exists(parent))
			{
				throw new DirectoryNotFoundException($"The parent folder of '{path}' does not exist.");
			}
			Directory.CreateDirectory(path);
		}

		public static bool Exists(string path) => Directory.Exists(path);

		/// <summary>Deletes the directory if it is there; true if it is gone afterwards. Never throws.</summary>
		public static bool SafeDeleteDir(string path, bool recursive)
		{
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, recursive);
				}
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
			{
			}
			return !Directory.Exists(path);
		}
	}

	/// <summary>A string builder for long texts.</summary>
	public class LStringBuilder
	{
		private readonly StringBuilder _builder = new StringBuilder();

		public int Length => _builder.Length;

		public LStringBuilder Append(string value)
		{
			_builder.Append(value);
			return this;
		}

		public LStringBuilder AppendLine(string value)
		{
			_builder.AppendLine(value);
			return this;
		}

		public override string ToString() => _builder.ToString();
	}

	/// <summary>A list for many elements.</summary>
	public class LList<T> : List<T>
	{
		public LList()
		{
		}

		public LList(IEnumerable<T> items)
			: base(items)
		{
		}
	}

	/// <summary>A memory stream for large contents.</summary>
	public class ChunkedMemoryStream : MemoryStream
	{
		public ChunkedMemoryStream()
		{
		}

		public ChunkedMemoryStream(byte[] buffer, int index, int count)
			: base(buffer, index, count)
		{
		}
	}

	public static class CollectionExtensions
	{
		public static LList<T> ToLList<T>(this IEnumerable<T> items) => new LList<T>(items);

		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (var item in items)
			{
				collection.Add(item);
			}
		}
	}
}
