/*
 * Reads, writes, checks and deletes files by joining each file name onto StoragePath, which stays
 * empty unless a path is passed to the constructor. With an empty StoragePath, Path.Combine
 * returns the file name unchanged, so the name is used as given.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MILEFEN.Survey.Common.Interfaces;

namespace MILEFEN.Survey.Services
{
	public class PCFileProvider: IFileProvider
	{
		public string StoragePath { get; } = string.Empty;

		public PCFileProvider() { }

		public PCFileProvider(string path) : this()
		{
			StoragePath = path;
		}

		public Task SaveFileAsync(Stream stream, string fileName)
		{
			// The seek here is unconditional, so the stream must be seekable, and its whole
			// content is written from the start.
			stream.Seek(0, SeekOrigin.Begin);
			// FileMode.Create replaces any existing file that has the same name.
			using (FileStream localFile = File.Open(Path.Combine(StoragePath, fileName), FileMode.Create, FileAccess.Write))
			{
				stream.CopyToAsync(localFile).Wait();
				localFile.Close();
				return Task.CompletedTask;
			}
		}

		public void SaveFile(Stream stream, string fileName)
		{
			stream.Seek(0, SeekOrigin.Begin);
			using (FileStream localFile = File.Open(Path.Combine(StoragePath, fileName), FileMode.Create, FileAccess.Write))
			{
				stream.CopyToAsync(localFile).Wait();
			}
		}

		public void DeleteFile(string fileName)
		{
			string directoryPath = Path.Combine(StoragePath, fileName);
			if (File.Exists(directoryPath))
				File.Delete(directoryPath);
		}

		public Stream ReadFile(string fileName)
		{
			string directoryPath = Path.Combine(StoragePath, fileName);

			if (!File.Exists(directoryPath))
				return null;

			var stream = new MemoryStream();
			using (FileStream file = File.Open(directoryPath, FileMode.Open, FileAccess.Read))
			{
				// This copy is synchronous, and the returned MemoryStream is left positioned at
				// its end.
				file.CopyTo(stream);
				return stream;
			}
		}

		public bool FileExists(string fileName) => File.Exists(Path.Combine(StoragePath, fileName));
	}
}
