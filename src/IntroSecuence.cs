/*
 * Provides the steps of the first-level swipe tutorial as public methods: toggling the dark
 * overlay and mask, showing the ball and drawer, firing a dummy shot, highlighting goals, moving
 * the arrow and re-sorting goal renderers. Start records the tutorial step with analytics.
 */
using UnityEngine;

public class IntroSecuence : UnityEngine.MonoBehaviour 
{
	public GameObject blackText;
	public GameObject ball;
	public GameObject handCursor;
	public GameObject mask;
	public GameObject arrow;
	public AnimationCurve arrowposByaspect;
	
	void Start()
	{
		Singleton<AnalyticsManager>.Instance.CompleteTutorialStep("1_level1_swipe_tutorial_displayed");
	}

	public void ModifyLayers(string layer, int sortingOrder)
	{
		Renderer goalRenderer = null;
		// Goals without a Renderer are skipped; for the rest, the first ParticleSystemRenderer on
		// the goal or its children gets the same layer and order so its particles draw with it.
		foreach(GameObject goal in GameController.instance.goals)
		{
			goalRenderer = goal.GetComponent<Renderer>();
			if (goalRenderer != null)
			{
				goalRenderer.sortingLayerName = layer;
				goalRenderer.sortingOrder = sortingOrder;
				ParticleSystemRenderer psr = goalRenderer.GetComponentInChildren<ParticleSystemRenderer>();
				if(psr != null)
				{
					psr.sortingLayerName = layer;
					psr.sortingOrder = sortingOrder;
				}
				
			}
		}
	}

	public void HideOpacity()
	{
		blackText.SetActive(false);
	}
	
	public void ShowOpacity()
	{
		blackText.SetActive(true);
	}
	
	public void ShowBall()
	{
		ball.SetActive(true);
	}
	
	public void RemoveHandCursorOnShoot()
	{
		// Removes both the hand cursor object and the TutorialTap component on this object, ending
		// the tap prompt.
		Destroy(handCursor);
		Destroy(GetComponent<TutorialTap>());
	}

	public void Shoot()
	{
		GameController.instance.cannon.ShootDummyBall();
	}	

	public void ShowDrawer()
	{
		GameController.instance.cannon.drawer.EnableDrawerRenderer();
	}
	
	public void HighlightGoals()
	{
		GameController.instance.introTutorial.GetComponent<LandscapeTutorialsManager>().HighlightGoalsIntroTutorial();
	}
	
	public void Mask()
	{
		mask.SetActive(!mask.activeSelf);
	}
	
	public void MoveArrow()
	{		
		// The shift is added to the current position, so each call moves the arrow again; the
		// amount comes from the curve evaluated at the camera's aspect ratio.
		arrow.transform.localPosition += new Vector3(arrowposByaspect.Evaluate(Camera.main.aspect), 0, 0);
	}
}
