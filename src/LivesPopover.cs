using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lives refill popup paid with virtual coins, with a route to social login. Each callback passed
/// to ShowLivesPopUp runs at most once and is then cleared.
/// </summary>
public class LivesPopover : Popover
{
    /// <summary>
    /// priceTexts must hold exactly this many entries, or OnEnable logs an error and leaves the
    /// price unset.
    /// </summary>
    private const int LIVES_INAPPS_NUMBER = 1;

    public Text[] priceTexts;  // El número de elementos debe coincidir con el número de inapps de compra de vidas.
    public Button refillButton;
    public GameObject fbButton;
    public GameObject timer;
    public RectTransform textTransform;
    public GameObject closeButton;
    public GameObject particleShine;

    private Image backgroundImage;

    private float yText;
    private bool purchaseInProgress = false;
    private bool _showDarkBackground;

    private Action onLivesRefilled;
    private Action onCancel;

    private void Awake()
    {
        backgroundImage = GetComponent<Image>();

        if(Singleton<AppConfig>.Instance.Quality == QualityLevel.LOWEST)
        {
            particleShine.SetActive(false);
        }
    }

    protected override void Start()
    {
        base.Start();

        // The text's scene Y position is saved here; Show restores it when lives are not full and
        // moves the text to 0 when they are.
        yText = textTransform.anchoredPosition.y;
    }

    protected override void Update()
    {

        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            // Escape counts as a cancel and runs onCancel.
            CloseLivesPopUp(false);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Se establecen los precios.
        if (priceTexts.Length == LIVES_INAPPS_NUMBER)
        {
            priceTexts[0].text = Singleton<InAppsManager>.Instance.GetVirtualInAppPrice("refillLives", false).ToString();
        }
        else
        {
            Debug.LogError(name + "CoinsPopover component: coinsQuantities.Length tiene un valor no válido. Debe coincidir con el números de inapps de comprar vidas.");
        }
    }

    public void ShowLivesPopUp(bool showDarkBackground = false, Action onLivesRefilledAction = null, Action onCancelAction = null)
    {
        this.onLivesRefilled = onLivesRefilledAction;
		this.onCancel = onCancelAction;

        _showDarkBackground = showDarkBackground;

        if(Singleton<AgeGate>.Instance.AgeGatePassed())
        {
            textTransform.gameObject.SetActive(true);
            fbButton.SetActive(true);
        }
        else
        {
            textTransform.gameObject.SetActive(false);
            fbButton.SetActive(false);
        }


        // Needs an AspectRatioFitter on the first child. Uses 0.97 when lives are full, where Show
        // hides the timer and refill button, and 0.79 otherwise.
        if (Singleton<LivesSystem>.Instance.Lives == Singleton<LivesSystem>.Instance.MaxLives)
        {
            gameObject.transform.GetChild(0).GetComponent<AspectRatioFitter>().aspectRatio = 0.97f;
        }
        else
        {
            gameObject.transform.GetChild(0).GetComponent<AspectRatioFitter>().aspectRatio = 0.79f;
        }
        
        if (backgroundImage != null)
        {
            Color c = Color.black;
            if (_showDarkBackground)
            {
                // Black at two-thirds alpha.
                c.a = 0.66666666666666666666666666666667f;
            }
            else
            {
                c.a = 0f;
            }
            backgroundImage.color = c;
        }

        Show();
    }

    public void CloseLivesPopUp(bool livesRefilled)
    {
        // Passes null to PopoverAction when the dark background is shown and false otherwise. The
        // hide is requested before the callback runs.
        UIController.PopoverAction(_showDarkBackground ? null : (bool?)false, Hide, livesRefilled ? UISound.ACCEPT : UISound.CANCEL);

        // Only the callback that matches the outcome runs and is cleared. The other stays set
        // until the next ShowLivesPopUp replaces it.
        if (onLivesRefilled != null && livesRefilled)
        {
            onLivesRefilled();
            onLivesRefilled = null;
        }
        else if (onCancel != null && !livesRefilled)
        {
            onCancel();
            onCancel = null;
        }
    }

	public void Buy(string inAppToBuy)
    {
        SoundManager.Instance.PlayClickSound();

        // Only one purchase at a time; PurchaseDone or PurchaseCanceled clears the flag.
        if (!purchaseInProgress)
        {
            purchaseInProgress = true;
            LevelPopover.popUpOverlayed = true;
            Singleton<InAppsManager>.Instance.BuyWithVirtualCoin(inAppToBuy, PurchaseDone, PurchaseCanceled, true, true);
        }
        else
        {
            Debug.LogWarning("Se está intentando comprar vidas y hay una petición anterior no resuelta.");
        }
    }

    public override void Show()
    {

        base.Show();


        if (Singleton<LivesSystem>.Instance.Lives == Singleton<LivesSystem>.Instance.MaxLives)
        {
            timer.SetActive(false);
            refillButton.gameObject.SetActive(false);
            textTransform.anchoredPosition = new Vector2(0, 0);
        }
        else
        {
            timer.SetActive(true);
            refillButton.gameObject.SetActive(true);
            textTransform.anchoredPosition = new Vector2(0, yText);
        }
    }

    public void AskLivesButtonClicked()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            SoundManager.Instance.PlayClickSound();
            Action ok = () =>
            {
                FrozenPeggleFacebookManager.Login();
            };
            Messenger.Broadcast<string, Action>("ShowMessage", Singleton<Localization>.Instance.Get("connection_error") + ". " + Singleton<Localization>.Instance.Get("connection_error_detail"), ok);
        }
        else if (FrozenPeggleFacebookManager.IsUserLogged == false)
        {
            SoundManager.Instance.PlayClickSound();
            Messenger.Broadcast("ShowGenericLoading");
            FrozenPeggleFacebookManager.OnUserLoggedInEvent += OnUserLoggedIn;
            FrozenPeggleFacebookManager.Login();
        }
        else
        {
            UIController.Instance.AskLivesButtonClicked();
        }
    } 

    private void OnUserLoggedIn(bool loggedIn)
    {
        FrozenPeggleFacebookManager.OnUserLoggedInEvent -= OnUserLoggedIn;

        if(loggedIn)
        {
            Singleton<SaveManager>.Instance.OnUserInfoReceived += UserProgresUpdated;
        }
        else
        {
            Messenger.Broadcast<Action>("CloseLoading", null);
        }
    }

    private void UserProgresUpdated()
    {
        Singleton<SaveManager>.Instance.OnUserInfoReceived -= UserProgresUpdated;

        if (Singleton<AppConfig>.Instance.encourageConnectToFb.GiveReward())
        {
            Singleton<AppConfig>.Instance.encourageConnectToFb.ClaimReward();

            Messenger.Broadcast("ShowMessage", string.Format(Singleton<Localization>.Instance.Get("connect_reward"), Singleton<AppConfig>.Instance.encourageConnectToFb.GetGoldCoinsReward()), new Action( ()=> { CloseLivesPopUp(false);UIController.Instance.AskLivesButtonClicked();})); 
        }
    }

    #region PURCHASE LISTENERS
    /// <summary>
    /// Método llamado cuando la compra está hecha.
    /// </summary>
    /// <param name="virtualCoinInApp">Id de la moneda virtual.</param>
    private void PurchaseDone(string virtualCoinInApp)
    {
        purchaseInProgress = false;
        switch (virtualCoinInApp)
        {
            case "refillLives":
                Singleton<LivesSystem>.Instance.RefillLives();
                Debug.Log($"<color=green>Vidas rellenadas correctamente.</color>");
                break;
            case "refillLivesPlusOne":
                Singleton<LivesSystem>.Instance.RefillLives();
                Debug.Log($"<color=green>No se permite aumentar el máximo de vidas.</color>");
                break;
        }
        // Passing true runs onLivesRefilled, which on the level popup retries play.
        CloseLivesPopUp(true);
        LevelPopover.popUpOverlayed = false;
    }

    private void PurchaseCanceled()
    {
        purchaseInProgress = false;
        Debug.Log($"<color=yellow>Compra de vidas cancelada.</color>");
        LevelPopover.popUpOverlayed = false;
    }
    #endregion
}
