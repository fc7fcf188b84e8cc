using System;
using System.IO;
using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.ConfigurationSerializer;

namespace Alvotor.Utilities.ConfigurationSerializer
{
	/// <summary>
	/// Same save and load scheme as ConfigurationTool, but writes through
	/// RobustConfigurationSerializer instead of DataContractSerializer.
	/// </summary>
	public static class RobustConfigurationTool<T> where T : new()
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
					// Copy errors are swallowed so a missing backup never blocks saving.
					fileInfo.CopyTo (fileOld.FullName, true);
				} catch {
				}
			}

			// curent configuration
			using (var stream = new FileStream(fileNew.FullName, FileMode.Create)) {
				var serializer = new RobustConfigurationSerializer (typeof(T));
				serializer.Serialize (stream, item);
			}

			// current settings are a success
			if (fileNew.Exists) {
				try {
					// Swapping in only after serialization completes keeps a half-written file out
					// of the target path.
					fileNew.CopyTo (fileInfo.FullName, true);
				} catch (Exception e) { 
					if (fileOld.Exists) {
						// Puts the last backup back before rethrowing, so the target holds either
						// the new or the previous settings.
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
			// Only a missing main file triggers the backup; an unreadable main file is not retried
			// from ".old".
			if (!fileInfo.ReallyExists()) {
				fileToRead = fileOld;
				if (!fileOld.Exists) {
					throw new ArgumentException (fileInfo.FullName + " not found.");
				}
			}

			using (var stream = new FileStream (fileToRead.FullName, FileMode.Open, FileAccess.Read)) {
				var serializer = new RobustConfigurationSerializer (typeof(T));
				return (T) serializer.Deserialize (stream);
			}
		}

		#endregion
	}
}
