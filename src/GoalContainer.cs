/*
 * Shows a level's goal progress in one of three UI layouts picked from the level type: a
 * two-counter layout, a paint layout of up to four colour counters with ticks, or a single counter
 * with a type-specific icon. The full SetGoal overload draws the counters and stores its arguments
 * in a static array shared by every instance, and the array overload replays those stored values.
 * OnDestroy clears the shared array, and each instance's first draw may notify the intro tutorial.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GoalContainer : MonoBehaviour {

	public bool isInLevelPopover;
	public GameObject singleContainer;
	public GameObject doubleContainer;

	public GameObject singleYellow;
	public GameObject singleTorch;
	public GameObject singleHeart;
	public GameObject singleHoles;
	public GameObject singleSnow;
	public GameObject singleTrolls;
	public GameObject singleLamps;
	public GameObject singleScore;
	public GameObject singleSnowgies;
	public GameObject singleSunflowers;
	public GameObject singleHoney;
	public GameObject singleShapes;
	public GameObject singleCrystalBall;
	public GameObject singleDucklings;
	public TextMeshProUGUI singleText;

	public TextMeshProUGUI doubleFirstText;
	public TextMeshProUGUI doubleSecondText;

	public GameObject paintContainer;

	public GameObject color1Container;
	public TextMeshProUGUI color1Text;
	public GameObject color1Tick;
	public GameObject color2Container;
	public TextMeshProUGUI color2Text;
	public GameObject color2Tick;
	public GameObject color3Container;
	public TextMeshProUGUI color3Text;
	public GameObject color3Tick;
	public GameObject color4Container;
	public TextMeshProUGUI color4Text;
	public GameObject color4Tick;

	public HorizontalLayoutGroup paintLayout;
	public AspectRatioFitter paintApectRatio;

	/// <summary>
	/// Holds the nine SetGoal arguments in parameter order: the level, then the eight counts boxed
	/// as int. It is null until the first draw and again after any instance is destroyed.
	/// </summary>
	public static object[] currentStatus;

	/// <summary>
	/// Limits the tutorial notification to this instance's first SetGoal call.
	/// </summary>
	private bool onceTime = true;

	/// <summary>
	/// Redraws from currentStatus and does not read the status argument. It does nothing while
	/// nothing is stored.
	/// </summary>
	public void SetGoal(object[] status)
	{
		if(currentStatus != null)
		{
			// These casts depend on the order in which the other overload fills the array;
			// unboxing an element that is not an int would throw.
			SetGoal((LevelData)currentStatus[0], (int)currentStatus[1], (int)currentStatus[2], (int)currentStatus[3], (int)currentStatus[4], (int)currentStatus[5], (int)currentStatus[6], (int)currentStatus[7], (int)currentStatus[8]);
		}
	}

	/// <summary>
	/// Unused count pairs default to -1. For PAINT levels, a zero total hides that colour's
	/// container.
	/// </summary>
	public void SetGoal(LevelData level, int first, int totalFirst, int second=-1, int totalSecond=-1, int third=-1, int totalThird=-1, int fourth=-1, int totalFourth=-1)
	{
		// Only one of the three layout containers is left active.
		singleContainer.SetActive((level.type != LevelType.COLORED_AND_TORCH) && (level.type != LevelType.PAINT));
		doubleContainer.SetActive(level.type == LevelType.COLORED_AND_TORCH);
		paintContainer.SetActive(level.type == LevelType.PAINT);

		if(level.type == LevelType.COLORED_AND_TORCH)
		{
			doubleFirstText.text = first+"/"+totalFirst;
			doubleFirstText.enableWordWrapping = false;
			doubleSecondText.text = second+"/"+totalSecond;
			doubleSecondText.enableWordWrapping = false;
		}
		else if(level.type == LevelType.PAINT)
		{
			// Counts the colours with a nonzero total, which selects the padding and aspect ratio
			// further down.
			int containers = 0;

			if(totalFirst != 0)
			{
				containers ++;
			}

			if(totalSecond != 0)
			{
				containers ++;
			}

			if(totalThird != 0)
			{
				containers ++;
			}

			if(totalFourth != 0)
			{
				containers ++;
			}

			color1Container.SetActive(totalFirst != 0);
			// When the count reaches the total, a tick replaces the text. For example, 3/5 shows
			// "3/5", while 5/5 hides the text and shows the tick.
			if(first<totalFirst)
			{
				color1Text.text = first+"/"+totalFirst;
			}
			else
			{
				color1Tick.SetActive(true);
				color1Text.gameObject.SetActive(false);
			}

			color2Container.SetActive(totalSecond != 0);
			if(second<totalSecond)
			{
				color2Text.text = second+"/"+totalSecond;
			}
			else
			{
				color2Tick.SetActive(true);
				color2Text.gameObject.SetActive(false);
			}

			color3Container.SetActive(totalThird != 0);
			if(third<totalThird)
			{
				color3Text.text = third+"/"+totalThird;
			}
			else
			{
				color3Tick.SetActive(true);
				color3Text.gameObject.SetActive(false);
			}

			color4Container.SetActive(totalFourth != 0);
			if(fourth<totalFourth)
			{
				color4Text.text = fourth+"/"+totalFourth;
			}
			else
			{
				color4Tick.SetActive(true);
				color4Text.gameObject.SetActive(false);
			}

			// The layout is adjusted only when both components are assigned. The final branch
			// covers four colours and also zero. For example, two colours inside the popover give
			// padding 9/15 and an aspect ratio of 3.33.
			if(paintApectRatio != null && paintLayout != null)
			{
				if(containers == 1)
				{
					paintLayout.padding.left = 0;
					paintLayout.padding.right = 6;

					paintApectRatio.aspectRatio = 2;
				}
				else if(containers == 2)
				{
					paintLayout.padding.left = 9;
					paintLayout.padding.right = 15;

					paintApectRatio.aspectRatio = isInLevelPopover ? 3.33f : 2.92f;
				}
				else if(containers == 3)
				{
					paintLayout.padding.left = 9;
					paintLayout.padding.right = 15;

					paintApectRatio.aspectRatio = isInLevelPopover ? 4.7f : 3.94f;
				}
				else
				{
					paintLayout.padding.left = 15;
					paintLayout.padding.right = 13;
					paintLayout.spacing = 7;

					paintApectRatio.aspectRatio = isInLevelPopover ? 5.4f : 4.2f;
				}
			}
		}
		else if(level.type == LevelType.SCORE)
		{
			// Score levels show only the target total, not progress, and swap the yellow icon for
			// the score icon.
			singleText.text = ""+totalFirst;
			singleScore.SetActive(true);
			singleYellow.SetActive(false);
		}
		else
		{
			// Each icon is switched on only for its own level type, so an unlisted type shows no
			// icon.
			singleYellow.SetActive(level.type == LevelType.COLORED);
			singleTorch.SetActive(level.type == LevelType.TORCH);
			singleHeart.SetActive(level.type == LevelType.DROP_HEART);
			singleHoles.SetActive(level.type == LevelType.HOLES);
			singleSnow.SetActive(level.type == LevelType.FIGHT_THE_FREEZING);
			singleTrolls.SetActive(level.type == LevelType.TROLLS);
			singleLamps.SetActive(level.type == LevelType.TROLLS_CRYSTALS);
			singleSnowgies.SetActive(level.type == LevelType.SNOWGIE);
			singleSunflowers.SetActive(level.type == LevelType.SUNFLOWER);
			singleHoney.SetActive(level.type == LevelType.HONEY);
			singleShapes.SetActive(level.type == LevelType.REVEAL_THE_SHAPES);
			singleCrystalBall.SetActive(level.type == LevelType.CRYSTAL_BALL);
			singleDucklings.SetActive(level.type == LevelType.DUCKLINGS);
			singleText.text = first+"/"+totalFirst;
		}

		// The snapshot is taken after drawing, so the array overload can repeat this exact state
		// later.
		currentStatus = new object[]{level, first, totalFirst, second, totalSecond, third, totalThird, fourth, totalFourth};

		if(onceTime)
		{
			onceTime = false;

			// The tutorial is told only when quality is not LOW and the character intro is
			// running.
			if(Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW && IntroTutorial.IsCharacterIntro())
			{
				GameController.instance.introTutorial.GoalContainerLoaded();
			}
		}
	}

	void OnDestroy()
	{
		// Because the status is shared, destroying any instance empties it, and array-overload
		// calls do nothing until the full overload runs again.
		currentStatus = null;
	}
}
