/*
 * At top quality on non-branch levels, hides the separate background pieces and the board and
 * shows this object's own sprite instead. Branch levels keep the pieces, and other qualities
 * destroy this object.
 */
using UnityEngine;

public class BackgroundsLowQuality : MonoBehaviour 
{
	public SpriteRenderer leftBackground;
	public SpriteRenderer rightBackground;
	public SpriteRenderer centerBackground;
	public SpriteRenderer board;
	
	private void Start()
	{
		if(AppConfig.Instance.Quality == QualityLevel.HIGH)
		{
			if(Level.Instance.SelectedLevel.branch > 0)
			{
				return;
			}

			leftBackground.enabled = false;
			rightBackground.enabled = false;
			centerBackground.enabled = false;
			board.enabled = false;

			GetComponent<SpriteRenderer>().enabled = true;
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
