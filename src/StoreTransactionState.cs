/// <summary>
/// Five states a store transaction can report, from purchasing through deferred, failed or
/// refunded.
/// </summary>
public enum StoreTransactionState
{
	Purchased,
	Purchasing,
	Deferred,
	Failed,
	Refunded
}
