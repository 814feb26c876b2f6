using TMPro;
using UnityEngine;

/// <summary>
/// Reward tile: the icon of one user property with its quantity (hours for unlimited lives).
/// icons is indexed by FrozenUserProperty; a property without an icon shows only the quantity.
/// </summary>
public class UserPropertyItem : MonoBehaviour
{
	public GameObject[] icons;
	public TextMeshProUGUI quantityText;
	public Animator animator;

	public void Customize(FrozenUserProperty property, int quantity)
	{
		for (int i = 0; i < icons.Length; i++)
			icons[i].SetActive(i == (int)property);
		quantityText.text = property == FrozenUserProperty.InfiniteLives ? quantity + "h" : quantity.ToString();
	}

	public void Animate()
	{
		animator.Play("Show");
	}
}
