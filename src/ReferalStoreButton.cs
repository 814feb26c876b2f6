using UnityEngine;

public class ReferalStoreButton : MonoBehaviour {
	[HideInInspector]	public bool 		disabled ;

	public void	ShowreferalStore(){
		if (disabled) {
			return ;
		}
		ReferalStore rs = null ;
#if UNITY_IPHONE
		rs = GetComponent<IOSReferalStore>();
#elif UNITY_ANDROID
		rs = GetComponent<AndroidReferalStore>();
#endif
		if (rs != null) {
			rs.ShowReferalView() ;
			disabled = true ;
			rs.OnReferalStoreClosed += EnableButton ;
		}
	}
	
	void EnableButton(ReferalStore rs) {
		disabled = false ;
	}
}
