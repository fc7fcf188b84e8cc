using System;
using System.Runtime.Serialization;
using System.IO;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.Config
{
	/// <summary>
	/// Saves and loads a T as XML next to a ".old" backup and a ".new" temporary file, both named
	/// after the target path.
	/// </summary>
	public static class ConfigurationTool<T>
	{
		#region Methods

		public static void SaveToFile(FileInfo fileInfo, T item)
		{
			fileInfo.Directory.Create();
			var fileOld = new FileInfo (fileInfo.FullName + ".old");
			var fileNew = new FileInfo (fileInfo.FullName + ".new");

			// backup of the last valid configuration
			if (fileInfo.ReallyExists()) {
				try {
					// A failed backup copy is ignored so the save still goes ahead, leaving the
					// previous ".old" in place.
					fileInfo.CopyTo (fileOld.FullName, true);
				} catch {
				}
			}

			// curent configuration
			using (var stream = new FileStream(fileNew.FullName, FileMode.Create)) {
				new DataContractSerializer (typeof(T)).WriteObject (stream, item);
			}

			// current settings are a success
			if (fileNew.Exists) {
				try {
					// The ".new" file is only copied over the target once serialization has
					// finished, so a failed write leaves the target untouched.
					fileNew.CopyTo (fileInfo.FullName, true);
				} catch (Exception e) { 
					if (fileOld.Exists) {
						// On a failed swap the target is restored from the backup when one exists,
						// then the error is rethrown.
						fileOld.CopyTo (fileInfo.FullName, true);
					}
					throw e;
				}
				// Deleted only once the target holds the new settings, so a failed delete cannot
				// bring the backup back over them.
				fileNew.Delete();
			}
		}

		public static T LoadFromFile(FileInfo fileInfo)
		{
			if (fileInfo == null) {
				throw new ArgumentNullException ("fileInfo");
			}

			// if config file is missing, use backup file
			var fileOld = new FileInfo (fileInfo.FullName + ".old");
			var fileToRead = fileInfo;
			// Falls back to ".old" only when the main file is missing; a corrupt main file still
			// throws from ReadObject.
			if (!fileInfo.ReallyExists()) {
				fileToRead = fileOld;
				if (!fileOld.Exists) {
					throw new ArgumentException (fileInfo.FullName + " not found.");
				}
			}

			using (var stream = new FileStream (fileToRead.FullName, FileMode.Open, FileAccess.Read)) {
				var serializer = new DataContractSerializer (typeof(T));
				return (T) serializer.ReadObject (stream);
			}
		}

		#endregion
	}
}
