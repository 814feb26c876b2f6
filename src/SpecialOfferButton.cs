/*
 * Drives a special-offer button: the title shows the offer's localized name, a limited-time badge
 * appears only when there is an offer, the age gate is passed and the offer has an end time, and a
 * press opens the offer popup.
 */
using UnityEngine.UI;
using UnityEngine;

public class SpecialOfferButton : MonoBehaviour
{
	public Text specialOfferTitle;
	public GameObject limitedTime;

	public void SetTitleAndLimitedTime(SpecialOffer specialOffer)
	{
		if(specialOffer != null && !string.IsNullOrEmpty(specialOffer.name) && specialOfferTitle != null)
		{
			specialOfferTitle.text = Localization.Instance.Get(specialOffer.name);
		}
		// A null offer hides the badge and leaves the title unchanged.
		if(limitedTime != null)
		{
			limitedTime.SetActive(
					specialOffer != null
					&& AgeGate.Instance.AgeGatePassed() 
					&& specialOffer.GetEndTime().HasValue
				);
		}
	}

	public void ShowSpecialOffer()
	{
		if(MapUIController.Instance != null)
		{
			MapUIController.Instance.ShowSpecialOfferPopup();
		}
	}
}
