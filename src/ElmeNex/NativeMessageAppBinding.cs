using UnityEngine;

namespace ElmeNex
{
	/// <summary>
	/// Unity side of the native messaging extension. While implementation is null, every call does
	/// nothing and IsAvailable returns false.
	/// </summary>
	public class NativeMessageAppBinding : MonoBehaviour
	{
		#region TYPES

		[System.Serializable]
		public class Message
		{
			public string body;
			public byte[] imageData;
			public string imageTitle;
			public string imageSubtitle;
			public string caption;
			public string subcaption;
		    public string trailingCaption;
			public string trailingSubcaption;
			public string URL;
		}

		public enum Result
		{
			Cancelled = 0,
			Sent = 1,
			Failed = 2
		};

		#endregion

		#region EVENTS
		public static event System.Action<Result> OnDone;
		public static event System.Action<string> OnGameOpenedByURL;
		#endregion

		#region PROPERTIES

		private static NativeMessageAppBinding instance;
		/// <summary>
		/// Creates a persistent GameObject on first access.
		/// </summary>
		public static NativeMessageAppBinding Instance
		{
			get
			{
				if( instance == null )
				{
					GameObject go = new GameObject("NativeMessageAppBinding");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<NativeMessageAppBinding>();
				}
			
				return instance;
			}
		}

		private static INativeMessageAppBinding implementation = null;

		#endregion

		#region MEMBERS

		void Start()
		{	
			if( this != instance )
			{
				// Removes only an extra component, not its GameObject.
				Destroy( this );
			}
		}

		void OnDestroy() 
		{
			if( instance == this )
			{
				instance = null;
				// The implementation is cleared together with the instance.
				implementation = null;
			}
		}

		public bool IsAvailable()
		{
			bool res = false;

			if( implementation != null )
			{
				res = implementation.IsAvailable();
			}

			return res; 
		}

		public void GameReady() 
		{
			if( implementation != null )
			{
				implementation.GameReady();
			}
		}

		public void Send( Message _message ) 
		{
			if( implementation != null )
			{
				// JsonUtility writes the public fields of Message, including imageData.
				string messageJson = JsonUtility.ToJson( _message );
                Debug.LogWarning("[IMessageShareButton] json: " + messageJson);
				implementation.Send( messageJson );
			}
		}

		public void NextSpinDate(string _serializedDate)
		{
			if( implementation != null )
			{
				implementation.NextSpinDate(_serializedDate);
			}
		}

		public void NextFullLivesDate(string _serializedDate)
		{
			if( implementation != null )
			{
				implementation.NextFullLivesDate(_serializedDate);
			}
		}

		public void NextEventDate(string _serializedDate)
		{
			if( implementation != null )
			{
				implementation.NextEventDate(_serializedDate);
			}
		}

		public void SetPlayerLevel(int _level)
		{
			if( implementation != null )
			{
				implementation.SetPlayerLevel(_level);
			}
		}

		/// <summary>
		/// The native side sends the Result as an integer string: "0" Cancelled, "1" Sent, "2"
		/// Failed. int.Parse throws on text that isn't a number.
		/// </summary>
		public void OnFinished( string _res )	// called from native plugin
		{
			int resValue = int.Parse( _res );

			if( OnDone != null ){
				OnDone( (Result) resValue );
			}
		}

		public void OnOpenURL( string _url )	// called from native plugin
		{
			if( OnGameOpenedByURL != null ){
				OnGameOpenedByURL( _url );
			}
		}

		public string GetLaunchURL()
		{
			string url = null;

			if( PlayerPrefs.HasKey( "GameLaunchedByURL" )){
				url = PlayerPrefs.GetString( "GameLaunchedByURL" );
				// The key is deleted once read, so later calls return null until the key is
				// written again.
				PlayerPrefs.DeleteKey( "GameLaunchedByURL" );
			}

			return url;
		}

		#endregion
	} //class NativeMessageAppBinding
} //namespace ElmeNex
