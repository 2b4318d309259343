/*
 * Keeps files in a per-user folder beneath the local application data directory, where the folder
 * is named by the e-mail string given to the constructor. The constructor creates that folder if
 * it is missing and then sets StoragePath. Every file method joins its file name onto StoragePath
 * and works on that file directly.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MILEFEN.Survey.Common.Interfaces;

namespace MILEFEN.Survey.Services
{
	public class MobileFileProvider: IFileProvider
	{
		private readonly string path;

		public string StoragePath { get; }

		public MobileFileProvider(string userEmail)
		{
			path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

			// The folder is created here so that later saves can open files in it without checking
			// first.
			if (!UserDirectoryExists(userEmail))
				CreateUserDirectory(userEmail);

			this.StoragePath = Path.Combine(path, userEmail);
		}

		public Task SaveFileAsync(Stream stream, string fileName)
		{
			string directorypath = Path.Combine(StoragePath, fileName);
			stream.Seek(0, SeekOrigin.Begin);
			using (FileStream localFile = File.Open(directorypath, FileMode.Create, FileAccess.ReadWrite))
			{
				// Wait blocks until the copy ends, so the task this method returns has already
				// completed.
				stream.CopyToAsync(localFile).Wait();
				localFile.Close();
				return Task.CompletedTask;
			}
		}

		public bool FileExists(string fileName)
		{
			string filepath = Path.Combine(StoragePath, fileName);
			return File.Exists(filepath);
		}

		public void SaveFile(Stream stream, string fileName)
		{
			string directorypath = Path.Combine(StoragePath, fileName);
			// Unlike SaveFileAsync, a stream that cannot seek is copied from its current position
			// rather than from its start.
			if (stream.CanRead && stream.CanSeek)
				stream.Seek(0, SeekOrigin.Begin);

			using (FileStream localFile = File.Open(directorypath, FileMode.Create, FileAccess.ReadWrite))
			{
				stream.CopyToAsync(localFile).Wait();
			}
		}

		public Stream ReadFile(string fileName)
		{
			string directoryPath = Path.Combine(StoragePath, fileName);

			// A missing file yields null rather than an exception.
			if (!File.Exists(directoryPath))
				return null;

			var stream = new MemoryStream();
			using (FileStream file = File.OpenRead(directoryPath))
			{
				// The returned MemoryStream is left positioned at the end of the copied bytes, and
				// nothing here rewinds it.
				file.CopyToAsync(stream).Wait();
				return stream;
			}
		}

		public void DeleteFile(string fileName)
		{
			string directoryPath = Path.Combine(StoragePath, fileName);
			if (File.Exists(directoryPath))
				File.Delete(directoryPath);
		}

		public bool UserDirectoryExists(string userEmail)
			=> Directory.Exists(Path.Combine(path, userEmail));

		public void CreateUserDirectory(string userEmail)
			=> Directory.CreateDirectory(Path.Combine(path, userEmail));

	}
}
