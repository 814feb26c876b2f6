using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Map button of the reward wheel: a badge while a free spin is ready, else the time left for the
/// next one. The countdown is only updated while the map menu is shown.
/// </summary>
public class WheelButton : MonoBehaviour
{
	public GameObject spinAvailable;
	public Text timerText;

	private bool _menuShown = true;

	private void Update()
	{
		if (_menuShown)
			Refresh();
	}

	public void OnHideMenu()
	{
		_menuShown = false;
	}

	public void OnShowMenu()
	{
		_menuShown = true;
		Refresh();
	}

	private void Refresh()
	{
		bool available = Singleton<WheelManager>.Instance.SpinAvailable;
		spinAvailable.SetActive(available);
		timerText.gameObject.SetActive(!available);
		if (!available)
			timerText.text = Singleton<WheelManager>.Instance.SecondsForNextSpinFormatted();
	}
}
