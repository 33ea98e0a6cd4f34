// Stand-in for the unzip component (outside code, not part of this library): velriRio.Unzip is the
// interface the project holds, velriRio.UnzipClass unzips for real with System.IO.Compression, and
// ewUtils.Unzip holds the overwrite modes.
using System.IO;
using System.IO.Compression;

namespace velriRio
{
	public interface Unzip
	{
		string ZipName { get; set; }
		string DestDir { get; set; }
		bool RetainAttributes { get; set; }
		bool RecreateDirs { get; set; }
		ewUtils.Unzip.UnzipOverwriteMode OverwriteMode { get; set; }
		void Unzip();
	}

	public class UnzipClass : Unzip
	{
		public string ZipName { get; set; }
		public string DestDir { get; set; }
		public bool RetainAttributes { get; set; }
		public bool RecreateDirs { get; set; }
		public ewUtils.Unzip.UnzipOverwriteMode OverwriteMode { get; set; }

		public void Unzip()
		{
			using (ZipArchive archive = ZipFile.OpenRead(ZipName))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					string name = entry.FullName.Replace('\\', '/');
					string target = Path.Combine(DestDir, RecreateDirs ? name : Path.GetFileName(name));
					if (name.EndsWith("/"))
					{
						if (RecreateDirs)
							Directory.CreateDirectory(target);
						continue;
					}
					if (File.Exists(target) && OverwriteMode == ewUtils.Unzip.UnzipOverwriteMode.Never)
						continue;
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					entry.ExtractToFile(target, true);
					if (RetainAttributes)
						File.SetLastWriteTime(target, entry.LastWriteTime.LocalDateTime);
				}
			}
		}
	}
}

namespace ewUtils
{
	public class Unzip
	{
		public enum UnzipOverwriteMode
		{
			Never,
			Always
		}
	}
}
