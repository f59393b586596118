using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Spider.Tests
{
	/// <summary>
	/// The program reads and writes its files beside the working directory: each test runs in a
	/// fresh folder of its own and goes back afterwards.
	/// </summary>
	public class WorkFolder : IDisposable
	{
		private string strOld;
		public string Path;

		public WorkFolder()
		{
			strOld = Directory.GetCurrentDirectory();
			Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "spider-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path);
			Directory.SetCurrentDirectory(Path);
		}

		/// <summary>
		/// The database that ships beside Spider.exe, copied to Data in the work folder.
		/// </summary>
		public static void CopyDatabase()
		{
			Directory.CreateDirectory("Data");
			File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, System.IO.Path.Combine("Data", "data.db")), System.IO.Path.Combine("Data", "data.db"));
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(strOld);
			try { Directory.Delete(Path, true); } catch { }
		}
	}
}
