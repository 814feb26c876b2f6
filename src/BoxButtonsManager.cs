using UnityEngine;

/// <summary>
/// Tabs of the map's side box: the cross-promotion tab follows the config, and the dresses tab is
/// shown once there is more than one costume to choose from (a won costume adds one).
/// </summary>
public class BoxButtonsManager : MonoBehaviour
{
	public GameObject xPromoButton;
	public GameObject dressesButton;

	private void Start()
	{
		Refresh();
	}

	public void Refresh()
	{
		xPromoButton.SetActive(Singleton<AppConfig>.Instance.ShowXPromo);
		dressesButton.SetActive(CostumesManager.GetCostumesToDownload().Count > 1);
	}
}
