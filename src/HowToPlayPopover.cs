/*
 * How-to-play popover reached from the settings popover. Show hides settings and remembers whether
 * it was opened in game. Hide plays the cancel sound and reopens settings with that same flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class HowToPlayPopover : Popover
{
	bool _inGame;

	public Text multiplier1;
	public Text growing1;
	public Text double1;

	protected override void Start()
	{
		base.Start();
		// Formatting waits one second; each text receives its booster quantity in a {0}
		// placeholder, once per Start.
		Invoke("TranslateBoosterQuantities", 1f);
	}

	void TranslateBoosterQuantities()
	{
		multiplier1.text = string.Format(multiplier1.text, 20);
		growing1.text = string.Format(growing1.text, 10);
		double1.text = string.Format(double1.text, 3);
	}
	
	public void Show (bool inGame)
	{
		_inGame = inGame;

		UIController.Instance.settingsPopover.Hide();
		Show();
	}
	
	public override void Hide()
	{
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.guiCancel);

		base.Hide();
		
		UIController.Instance.settingsPopover.Show(_inGame);
	}
}
