// Stand-in for the referral-store plugin: the base that the platform stores derive from.
using System;
using UnityEngine;

public abstract class ReferalStore : MonoBehaviour
{
	public event Action<ReferalStore> OnReferalStoreClosed;

	public virtual void ShowReferalView()
	{
	}

	protected void _CallOnReferalStoreClosed()
	{
		OnReferalStoreClosed?.Invoke(this);
	}
}
