// Stand-in for the Java class com.elmenex.diskspace.DiskSpace (reached through AndroidJavaClass): free kilobytes of the drive holding Application.persistentDataPath.
using System;
using System.IO;
using UnityEngine;

namespace com.elmenex.diskspace
{
	public static class DiskSpace
	{
		// Internal and external storage are the same drive here.
		public static int availableSpace(bool external)
		{
			string path = Path.GetFullPath(Application.persistentDataPath);
			while (!Directory.Exists(path))
			{
				path = Path.GetDirectoryName(path);
			}
			return (int)Math.Min(new DriveInfo(path).AvailableFreeSpace / 1024, int.MaxValue);
		}
	}
}
