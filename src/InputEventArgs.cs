using UnityEngine;
 
/// <summary>
/// Event arg for input in pressed
/// </summary>
public class InputEventArgs : System.EventArgs
{
	/// <summary>
	/// The gesture handed to input event handlers, set by the constructor.
	/// </summary>
	public Gesture gesture;
	
	public InputEventArgs(Gesture _gesture)
	{
        gesture = _gesture;
	}
    
}
