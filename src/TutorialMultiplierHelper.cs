/*
 * Mirrors the live score display into a tutorial copy. The score text and star anchors are copied
 * once on Awake, and three rects are then pinned to their anchors every frame.
 */
using UnityEngine;
using TMPro;

public class TutorialMultiplierHelper : MonoBehaviour {
	public	 TextMeshProUGUI	points;
	public	 RectTransform		firstStar, secondStar, scoreBar, pointsT, reference;
	
	void Awake () {
		// Needs a ScoreContainer in the scene, since its fields are read right away.
		ScoreContainer scoreContainer = FindObjectOfType<ScoreContainer>();
		points.text = scoreContainer.scoreText.text;
		firstStar.anchorMin		 = scoreContainer.firstStar.anchorMin;
		firstStar.anchorMax		 = scoreContainer.firstStar.anchorMax;

		secondStar.anchorMin	 = scoreContainer.secondStar.anchorMin;
		secondStar.anchorMax	 = scoreContainer.secondStar.anchorMax;
	}

	// Update is called once per frame
	void Update () {
		// Zero offsets make each rect exactly fill the area between its anchors.
		scoreBar.offsetMin		 = Vector2.zero;
		scoreBar.offsetMax		 = Vector2.zero;
		pointsT.offsetMin		 = Vector2.zero;
		pointsT.offsetMax		 = Vector2.zero;
		reference.offsetMin		 = Vector2.zero;
		reference.offsetMax		 = Vector2.zero;
	}
}
