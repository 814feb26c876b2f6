namespace ElmeNex
{
	public class NativeMessageAppEditor : INativeMessageAppBinding
	{
		public bool IsAvailable()
		{
			return true;
		}

		public void GameReady()
		{
		}

		public void Send(string _messageJson)
		{
			// In the editor every send reports Sent immediately through OnFinished, without any
			// native side.
			NativeMessageAppBinding.Instance.OnFinished( ((int)NativeMessageAppBinding.Result.Sent).ToString() );
		}

		public void NextSpinDate(string _serializedDate)
		{
		}

		public void NextFullLivesDate(string _serializedDate)
		{
		}

		public void NextEventDate(string _serializedDate)
		{
		}

		public void SetPlayerLevel(int level)
		{
		}
	} //class NativeMessageAppEditor
} //namespace ElmeNex
