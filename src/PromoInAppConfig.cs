/*
 * Describes a promotional product that grants coins. Equality uses id, coins and name, and
 * noConsumable appears only in ToString.
 */
using UnityEngine;

public class PromoInAppConfig
{
	public string id;

	public int coins;

	public string name;

	public bool noConsumable;

	public override bool Equals (object obj)
	{
		return (obj is PromoInAppConfig) && 
				( (((PromoInAppConfig) obj).id == this.id) &&
				  (((PromoInAppConfig) obj).coins == this.coins) &&
				  (((PromoInAppConfig) obj).name == this.name));
	}

	public override int GetHashCode ()
	{
		// A null id or name throws here.
		return (id.GetHashCode() * 3 + coins * 27 + name.GetHashCode() * 13) << 26;
	}

	public override string ToString ()
	{
		return string.Format ("PromoInAppConfig id: {0} coins: {1} name: {2} noConsumable: {3}", id, coins, name, noConsumable);
	}
}
