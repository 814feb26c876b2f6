// Stand-in for the native messaging-extension plugin: the interface its platform bindings implement.
namespace ElmeNex
{
	public interface INativeMessageAppBinding
	{
		bool IsAvailable();
		void GameReady();
		void Send(string _messageJson);
		void NextSpinDate(string _serializedDate);
		void NextFullLivesDate(string _serializedDate);
		void NextEventDate(string _serializedDate);
		void SetPlayerLevel(int level);
	}
}
