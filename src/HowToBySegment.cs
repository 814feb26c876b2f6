/*
 * Loads the how-to prefab named by boostersPack from Resources and attaches it under this object
 * twice, right away and again one second later. After the second pass the component removes itself
 * and leaves the prefab in place.
 */
using UnityEngine;

public class HowToBySegment : UnityEngine.MonoBehaviour 
{

	public string sunBlast;
	public string boostersPack;
	GameObject instantiatedHowTo;
	Transform howToTransform;

	private int counter = 0;

	void Start () 
	{
		if(instantiatedHowTo == null)
		{
			instantiatedHowTo = (GameObject)Instantiate(Resources.Load("OnDemand/UI/HowTo/" + boostersPack));
			howToTransform = instantiatedHowTo.transform;

			Reposition();
			Invoke("Reposition", 1f);
		}
	}

	void Reposition()
	{
		counter++;

		if (howToTransform != null)
		{
			howToTransform.SetParent(this.transform);
			howToTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			howToTransform.localScale = Vector3.one;
		}

		// Start's call makes counter 1 and the delayed call makes it 2; Destroy(this) removes only
		// this component.
		if (counter == 2)
		{
			Destroy(this);
		}
	}
}
