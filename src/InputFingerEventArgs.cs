using UnityEngine;
 
/// <summary>
/// Event arg for input in pressed
/// </summary>
public class InputFingerEventArgs : System.EventArgs
{
	/// <summary>
	/// The finger event handed to input handlers, set by the constructor.
	/// </summary>
	public FingerEvent fingerEvent;
	
	public InputFingerEventArgs(FingerEvent _fingerEvent)
	{
		fingerEvent = _fingerEvent;
	}
    
}
