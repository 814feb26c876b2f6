/*
 * Every frame, copies the text of one TextMeshPro label into another while both are assigned.
 */
using TMPro;
using UnityEngine;

public class FakeCoins : MonoBehaviour
{
	public TextMeshProUGUI original;
	
	public TextMeshProUGUI fake;
	
	private void Update()
	{
		if (original != null && fake != null)
		{
			fake.text = original.text;
		}
	}
}
