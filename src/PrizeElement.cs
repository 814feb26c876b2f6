using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PrizeElement : MonoBehaviour
{
	public Animator ElementAnimator;

	public GameObject ElementParticles;

	public TextMeshProUGUI ElementQuantityText;

	public GameObject CoinsImage;

	public GameObject LivesImage;

	public GameObject InfiniteLivesImage;

	public GameObject SnowgiesImage;

	public GameObject SuperAimImage;

	public GameObject SunBlastImage;

	public GameObject BoostersPackImage;

	public GameObject FireballImage;

	public GameObject GrowingBallImage;

	public GameObject DoubleBallImage;

	/// <summary>
	/// Shows the icon matching the property, with Fireball covering both fireball kinds. For any
	/// other property all icons stay hidden, but the quantity is still shown.
	/// </summary>
	public void Init(FrozenUserProperty property, int quantity)
	{
		ElementQuantityText.text = quantity.ToString();
		CoinsImage.SetActive(property == FrozenUserProperty.Coins);
		LivesImage.SetActive(property == FrozenUserProperty.Lives);
		InfiniteLivesImage.SetActive(property == FrozenUserProperty.InfiniteLives);
		SnowgiesImage.SetActive(property == FrozenUserProperty.SnowgiesPowerUps);
		SuperAimImage.SetActive(property == FrozenUserProperty.SuperAimPowerUps);
		SunBlastImage.SetActive(property == FrozenUserProperty.SunBlastPowerUps);
		BoostersPackImage.SetActive(property == FrozenUserProperty.BoostersPackPowerUps);
		FireballImage.SetActive(property == FrozenUserProperty.FireballPowerUps || property == FrozenUserProperty.FireballPreLevelPowerUps);
		GrowingBallImage.SetActive(property == FrozenUserProperty.GrowingBallPreLevelPowerUps);
		DoubleBallImage.SetActive(property == FrozenUserProperty.DoubleBallPreLevelPowerUps);
		ElementAnimator.Play("Show");
		ElementParticles.SetActive(value: true);
	}
}
