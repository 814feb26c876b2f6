/*
 * Gives static access to free disk space on Android through a Java helper class, converting
 * kilobytes to megabytes rounded to two decimals. It also sums a folder's file sizes recursively
 * and exposes the persistent data path used as the cache folder.
 */
using UnityEngine;
using System.IO;


namespace ElmeNex
{
	public class DiskSpacePlugin : MonoBehaviour
	{

		public static int AvailableSpaceKb
		{
			get {
				using (AndroidJavaClass ajc = new AndroidJavaClass("com.elmenex.diskspace.DiskSpace"))
				{
				// The flag false asks for internal space and true for external space. The value is
				// treated as kilobytes, since the megabyte properties divide it by 1024.
				int space = ajc.CallStatic<int>("availableSpace", false);
				
				return space;
				}
			}
		}
		
		public static float AvailableSpaceMb 
		{
			get {
				// Rounds to two decimals: 1000 kB gives 0.9765625 MB, which becomes 97.65625,
				// rounds to 98, and ends as 0.98.
				return Mathf.Round(AvailableSpaceKb / 1024.0f * 100) / 100.0f;
			}
		}

		public static int AvailableExternalSpaceKb
		{
			get {
				using (AndroidJavaClass ajc = new AndroidJavaClass("com.elmenex.diskspace.DiskSpace"))
				{
				int space = ajc.CallStatic<int>("availableSpace", true);
				
				return space;
				}
			}
		}

		public static float AvailableExternalSpaceMb
		{
			get {
				return Mathf.Round(AvailableExternalSpaceKb / 1024.0f * 100) / 100.0f;
			}
		}
		
		
		public static int UsedCacheSpaceKb
		{
			get {
				return 0;
			}
		}

		public static float UsedCacheSpaceMb
		{
			get {
				return Mathf.Round(UsedCacheSpaceKb / 1024.0f * 100) / 100.0f;
			}
		}

		
		public static int GetFolderSize(string folder)
		{
			// The size is summed in bytes, including every subfolder through recursion.
			long appSize = 0;  
			
			try 
			{     
				string[] Files = System.IO.Directory.GetFiles(folder);     
				foreach (string sFileName in Files)    
				{      
					FileInfo fiSrc = new System.IO.FileInfo(System.IO.Path.Combine(folder, sFileName));      
					appSize = appSize + fiSrc.Length;    
				}      
				
				string[] Dirs = Directory.GetDirectories(folder);      
				foreach (string sDir in Dirs) {      
					appSize = appSize + GetFolderSize(System.IO.Path.Combine(folder, sDir));   
				}   
				
			}   
			catch (System.Exception) {   
			}    
			
			return (int)System.Math.Min(appSize, int.MaxValue);
		}
		

		public static string CacheFolderPath
		{
			get {
			// Unity's persistentDataPath is returned as the cache folder.
			return Application.persistentDataPath;
			}
		}
	}
}
