/*
 * Downloads a bundle through WWWRequest when the component starts and saves the received bytes
 * under the persistent data path. It then starts a coroutine that loads the saved file through
 * Unity's cache and instantiates a prefab from it, so the file must be written before LoadAsset
 * runs.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using ElmeNex.Engine.Network;

public class TestAB : MonoBehaviour
{	
	void Start ()
	{
		WWWRequest request = WWWRequest.CreateNew( "http://assets.example/Development/AssetBundle/TestAB/iOS/trollsevent_prefabs", null, true, 30f );
		request.OnFinishedRequest += ( WWWRequest sender ) => {
			// File.Open cannot create missing folders, so the AB folder is made on first run.
			if ( !Directory.Exists( Application.persistentDataPath + "/AB" ) )
			{
				Directory.CreateDirectory( Application.persistentDataPath + "/AB" );
			}

			// FileMode.Create overwrites any file saved by an earlier run.
			FileStream fs = File.Open( Application.persistentDataPath + "/AB/trollsevent_prefabs", FileMode.Create, FileAccess.Write, FileShare.None );

			// Only bytesDownloaded bytes of the response buffer are written.
			fs.Write( sender.Response.bytes, 0, sender.Response.bytesDownloaded );

			fs.Close();

			Debug.Log( "Downloaded" );

			StartCoroutine( LoadAsset() );
		};
	}
	
	private IEnumerator LoadAsset()
	{
		float startTime = Time.realtimeSinceStartup;

		WWW download = WWW.LoadFromCacheOrDownload( "file://" + Application.persistentDataPath + "/AB/trollsevent_prefabs", 1 );

		yield return download;

		WWW _download = WWW.LoadFromCacheOrDownload( "file://" + Application.persistentDataPath + "/AB/trollsevent_prefabs", 0, 1u );

		yield return _download;

		// The bundle comes from the first, version 1 request.
		AssetBundle assetBundle = download.assetBundle;

		// The measured time spans both cache loads.
		float elapsedTime = Time.realtimeSinceStartup - startTime;
		Debug.Log( "AssetBundle loaded in " + elapsedTime + "seconds" );
		GameObject _go = assetBundle.LoadAsset<GameObject>( "LittleRock" );
		GameObject.Instantiate( _go );

		yield break;
	}
}
