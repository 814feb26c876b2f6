/*
 * Raises the frame rate to 60 when a scroll view starts being dragged, then hands control back to
 * a definer once scrolling has been still for over a second. AddTo hooks scroll changes, which
 * keep refreshing the timestamp that Update checks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PopoverScrollFramerate : MonoBehaviour, IBeginDragHandler
{
	public ITargetFrameRateDefiner framerateDefiner;

	private bool dragging = false;
	private float timeStamp;

	public static void AddTo(ScrollRect scrollRect, ITargetFrameRateDefiner framerateDefiner)
	{
		PopoverScrollFramerate popoverScrollFramerate = scrollRect.gameObject.AddComponent<PopoverScrollFramerate>();
		popoverScrollFramerate.framerateDefiner = framerateDefiner;
		scrollRect.onValueChanged.AddListener( popoverScrollFramerate.OnScrollChanged );
	}
	
	public void OnBeginDrag(PointerEventData eventData)
	{
		FramerateLimiter.SetTargetFramerate( 60 );
		dragging = true;
		timeStamp = Time.time;
	}
	
	public void OnScrollChanged( Vector2 value )
	{
		timeStamp = Time.time;
	}
	
	private void Update()
	{
		if( dragging == true )
			if( Time.time - timeStamp > 1f )
			{
				// With no definer, the 60 rate stays set, but dragging is still cleared.
				if( framerateDefiner != null )
					framerateDefiner.SetTargetFrameRate();
				dragging = false;
			}
	}
}
