/*
 * Describes one real-money store product: its id, coins granted, prices filled in from store data,
 * display flags and optional offer. Equality and hashing use identity and price fields, so two
 * separately loaded entries compare equal when those fields match.
 */
using UnityEngine;

public class InAppConfig
{
	public string conditions = "true";
	public string id;
	public string icon;
	public int coins;
	public string freeCoins;
	public float price;
    public string formattedPrice;

	public bool isSpecialOffer;
    public bool mostPopular;
    public bool bestValue;
    public bool notForChildren;

    public int unlimitedLivesTime;

    public InAppConfigOffer offer;

	public bool noConsumable;

	/// <summary>
	/// Compares id, coins, freeCoins, price, formattedPrice and isSpecialOffer. Icon, the other
	/// flags, offer and unlimitedLivesTime are ignored.
	/// </summary>
	public override bool Equals (object obj)
	{
		return (obj is InAppConfig) && 
				( (((InAppConfig) obj).id == this.id) &&
				  (((InAppConfig) obj).coins == this.coins) &&
				  (((InAppConfig) obj).freeCoins == this.freeCoins) &&
				  (((InAppConfig) obj).price == this.price) &&
				  (((InAppConfig) obj).formattedPrice == this.formattedPrice) &&
				  (((InAppConfig) obj).isSpecialOffer == this.isSpecialOffer) );
	}

	public override int GetHashCode ()
	{
		// Hashes a subset of the Equals fields, so equal entries always hash equal. A null id,
		// freeCoins or formattedPrice throws here.
		return (id.GetHashCode() * 3 + coins * 27 + freeCoins.GetHashCode() * 13 + Mathf.CeilToInt(price * 191) + formattedPrice.GetHashCode() * 431) << 26;
	}

	public override string ToString ()
	{
		return string.Format ("InAppConfig id: {0} icon: {1} coins: {2} freeCoins: {3} price: {4} formattedPrice: {5} isSpecialOffer: {6} mostPopular: {7} bestValue: {8} notForChildren: {9} unlimitedLivesTime: {10} noConsumable: {11}", id, icon, coins, freeCoins, price, formattedPrice, isSpecialOffer, mostPopular, bestValue, notForChildren, unlimitedLivesTime, noConsumable);
	}
}
