using System;
using UnityEngine;


public class InAppConfigOffer
{
    public string upText;
    public string downText;
    public string oldId;
    public float oldPrice;
    public string oldFormattedPrice;

    public DateTime initTime;
    public DateTime endTime;
    
    public string conditions;
    public string offerId;
    public int maxPurchases;
    
    public bool IsOfferActive
    {
        get
        {
            DateTime time = DateTime.Now;
            // The window includes initTime but excludes endTime, and is checked against device
            // local time.
            bool available = (time.CompareTo(initTime) >= 0 && time.CompareTo(endTime) < 0);
            
            if (available)
            {
                available = string.IsNullOrEmpty(conditions) || Singleton<BusinessRules>.Instance.CheckCondition(conditions, null);
            }
            
            if (available)
            {
                int boughtTimes = 0;
                
                if (maxPurchases > 0 && !string.IsNullOrEmpty(offerId))
                {
                    // Purchase counts are stored as "id:count" pairs joined by ";;". For example,
                    // "a:2;;b:1" gives 1 for offer "b".
                    string[] offers = Singleton<SaveManager>.Instance.User.GetStringUserPref("BoughtOffers", string.Empty).Split(new string[]{ ";;" }, StringSplitOptions.RemoveEmptyEntries);
                    string[] data = null;
                    
                    if (offers != null)
                    {
                        for (int i = 0; i < offers.Length; i++)
                        {
                            data = offers[i].Split(new string[]{ ":" }, StringSplitOptions.RemoveEmptyEntries);
                            
                            if (data != null && data.Length == 2)
                            {
                                // Matching is ordinal and case-sensitive. Only the first entry for
                                // an id is read.
                                if (string.Compare(data[0], offerId, StringComparison.Ordinal) == 0)
                                {
                                    // A count that fails to parse leaves boughtTimes at 0.
                                    int.TryParse(data[1], out boughtTimes);
                                    break;
                                }
                            }
                        }
                    }
                }
                
                // A maxPurchases of -1, or an empty offerId, removes the limit. Any other value
                // below 1 hides the offer.
                available = maxPurchases == -1 || string.IsNullOrEmpty(offerId) || boughtTimes < maxPurchases;
            }
            
            return available;
        }
    }
    
    
}
