using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class PurchaseUnlockBranchPopover : Popover
{
	public GameObject coinsButton;
	public GameObject keysButton;
	public GameObject keysLeftParent;
	public Text			coinsQuantity;
	public Text			keysQuantity;
	public Text			keysLeft;

	private int _branchNumber;
	private Action	_onPurchasedCallback;

	/// <summary>
	/// Only the currencies listed in the branch's reopen conditions get a visible button. A branch
	/// listing neither shows no unlock button at all.
	/// </summary>
	public void Show( Treasure treasure, Action onPurchasedCallback )
	{
		_branchNumber = treasure.branch;
		_onPurchasedCallback = onPurchasedCallback;

		SummerBranchLimitation summerLimitation = Singleton<AppConfig>.Instance.GetBranchLimitation( _branchNumber );

		if ( summerLimitation.reopenConditions.ContainsKey( SoftCurrency.COINS ) )
		{
			coinsButton.SetActive( true );
			coinsQuantity.text = summerLimitation.reopenConditions[SoftCurrency.COINS].ToString();
		}
		else
		{
			coinsButton.SetActive( false );
		}

		if ( summerLimitation.reopenConditions.ContainsKey( SoftCurrency.KEYS ) )
		{
			keysButton.SetActive( true );
			keysLeftParent.SetActive( true );
			keysQuantity.text = summerLimitation.reopenConditions[SoftCurrency.KEYS].ToString();
			// The player's current key balance appears only next to the keys option.
			keysLeft.text = Singleton<SaveManager>.Instance.User.Keys.ToString();
		}
		else
		{
			keysButton.SetActive( false );
			keysLeftParent.SetActive( false );
		}

		Show();
	}

	public void UnlockButtonClicked( bool keys )
	{
		// The price is read again from config at click time. The indexer assumes the chosen
		// currency is listed, which holds as long as only listed currencies have visible buttons.
		SummerBranchLimitation summerLimitation = Singleton<AppConfig>.Instance.GetBranchLimitation( _branchNumber );

		SoftCurrency softCurrency = keys ? SoftCurrency.KEYS : SoftCurrency.COINS;

		Singleton<InAppsManager>.Instance.BuyWithSoftCurrency( softCurrency, summerLimitation.reopenConditions[softCurrency], delegate
		{
			// Records the unlock moment in seconds from the base date, under a key per branch. It
			// is saved before buttons and chests are rebuilt and UnveilBranch is broadcast, so
			// they run after the unlock is stored.
			Singleton<SaveManager>.Instance.User.SetIntProgressPref( "unlocked_time_branch_" + _branchNumber, Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate, false );
			Singleton<SaveManager>.Instance.SaveUser( null, false );

			UIController.PopoverAction( false, this.Hide, UISound.CLICK );

			LevelButton.InitAllActiveLevelButtons();
			TreasureChest.InitAllTreasureChests();

			Messenger.Broadcast<int>( "UnveilBranch", _branchNumber );

			// The callback is optional.
			if ( _onPurchasedCallback != null )
				_onPurchasedCallback();
		}, ()=>{} );
	}

	public void CloseButtonClicked()
    {
        UIController.PopoverAction(false, this.Hide, UISound.CANCEL);
    }
}
