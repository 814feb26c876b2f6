using UnityEngine;

/// <summary>
/// Both flags default to false; without an Equals override, instances compare by reference.
/// </summary>
public class UpdateAvailable {
    public bool enable;
    public bool forceUpdate;

	public UpdateAvailable(){
		
	}
}
