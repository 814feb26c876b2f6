using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelPopoverLandscape : LevelPopover
{
    private const float _starRotation = 11.15f;

    public Button continueButton;
    public Button retryButton;
    public Button buyBallsButton;
    public Button closeContinueButton;

    public Text continueText;
    public Text winMessage;
    public Text loseMessage;
    public GameObject continueMessage;
    public Text bonusLabel;
    public Text normalLabel;

    public TextMeshProUGUI destinationScore;
    public TextMeshProUGUI mainScore;
    public TextMeshProUGUI bonusScoreCounter;

    public GameObject goalsLeft;
    public GameObject snowgiesRender;

    public GameObject closeParticles;
    public GameObject retryParticles;
    public GameObject continueParticles;

    public AnimationCurve starFillCurve;
    public GameObject selectBalls;
    public GameObject ornaments;
    public GameObject failedHeart;
    public GameObject replayKitButton;

    public ContinueBallsDeal continueDeal;
    public Text continueDiscount;

    /// <summary>
    /// Not serialized, so it is only set at runtime. Unity resets it to false on load.
    /// </summary>
    [System.NonSerialized]
    public bool animateHighscores = false;
    
    public Text numBalls;

    private Animator _snowgiesAnimator;
    private bool _purchaseInProgress;
    private bool _counterInProgress;
    private bool _alreadyShown;
    private bool _undoPending;

    
    private bool _moreBallsExclusive;

    private bool _showSimpleLose; // For RankedEvent

    public Text cost;

    public Text continueNormalPrice;

    public GameObject rankedEventIcon;

    Action _extraBallsPurchaseResult;

    // Cambiado para usar el popup del usuario
    private Text NumBalls
    {
        // With SimpleContinue, the label, cost and normal price all point at the shared
        // extraBallsPopover instead of this popover's own fields.
        get
        {
            if (AppConfig.Instance.SimpleContinue)
            {
                return GameUIController.Instance.extraBallsPopover.quantity;
            }
            else
            {
                return numBalls;
            }
        }
    }

    private Text Cost
    {
        get
        {
            if (AppConfig.Instance.SimpleContinue)
            {
                return GameUIController.Instance.extraBallsPopover.offerPrice;
            }
            else
            {
                return cost;
            }
        }
    }

    private Text ContinueNormalPrice
    {
        get
        {
            if (AppConfig.Instance.SimpleContinue)
            {
                return GameUIController.Instance.extraBallsPopover.normalPrice;
            }
            else
            {
                return continueNormalPrice;
            }
        }
    }

    // Tracking para el store.
    // Habria que mover esto al store en cuanto no sea necesario para tracking
    private string selectedVirtualInApp;

    protected override void Update()
    {
        // Capta el back del android y simula el close del popaup
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            // Si no hay ningun popup por encima.
            if (!popUpOverlayed)
            {
                // Called by method name, so renaming CloseContinueButtonClicked breaks this
                // silently.
                if (closeContinueButton.gameObject.activeInHierarchy)
                {
                    // llamar a CloseContinueButtonClicked con un delay para que lo primero sea cerrar el teclado.
                    Invoke("CloseContinueButtonClicked", 0.5f);
                }
                else
                {
                    CloseButtonClicked();
                }
            }
            // Si hay otro popup por encima, ignorar
            else
            {
                // One back press is consumed to clear the overlay flag. The next one acts on this
                // popover.
                popUpOverlayed = false;
            }
        }
    }

    public override void Init()
    {
        // Init runs once. The listeners added below are removed in OnDestroy.
        if (initialized)
            return;

        base.Init();

        // Branch -2 shows no title. A positive branch uses "bonus" and any other uses "level",
        // followed by the level number.
        levelName.text = Level.Instance.SelectedLevel.branch == -2 ? string.Empty : (Level.Instance.SelectedLevel.branch > 0 ? Localization.Instance.Get("bonus") : Localization.Instance.Get("level")) + " " + Level.Instance.GetSelectedLevelNumber();

        // No ornaments en los eventos
        ornaments.SetActive(Level.Instance.SelectedLevel.branch == -2 ? false : true);

        // Depends on the snowgies animator sitting two levels down under the first children of
        // snowgiesRender.
        _snowgiesAnimator = snowgiesRender.transform.GetChild(0).GetChild(0).GetComponent<Animator>();

        Messenger.AddListener<bool>("ShowMoreBallsPopUp",OnShowMoreBallsPopUp);
        Messenger.AddListener("MoreBallsChanged", OnMoreBallsChanged);


        ConfigureSummerSprites();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.StopFxLoopSound();
        }

        Messenger.RemoveListener<bool>("ShowMoreBallsPopUp", OnShowMoreBallsPopUp);
        Messenger.RemoveListener("MoreBallsChanged", OnMoreBallsChanged);
    }

    protected override void OnAnimationEnded(Animator animator, AnimatorStateInfo stateInfo)
    {
        // Animation events from other animators are ignored. Only the end of this popover's own
        // animation resets the continue elements and hides it.
        if (animator != null && _animator != null && animator == _animator)
        {
            _animator.enabled = false;
            if (ribbon != null)
            {
                ribbon.SetActive(true);
            }
            
            if (closeContinueButton != null)
                closeContinueButton.gameObject.SetActive(false);

            if (continueMessage != null)
                continueMessage.SetActive(false);

            if (goalsLeft != null)
                goalsLeft.gameObject.SetActive(false);

            if (buyBallsButton != null)
                buyBallsButton.gameObject.SetActive(false);

            GameUIController.Instance.SetFakeCoins(false);

            gameObject.SetActive(false);
        }
    }

    private void OnShowMoreBallsPopUp(bool undoPending)
    {
        // Determinar cual es el pack que me tengo que mostrar
        selectedVirtualInApp = "continueMoreBalls3_" + GameController.instance.BallAttempts.ToString();

        IsHiding = false;
        IsShowing = true;
        _undoPending = undoPending;
        _moreBallsExclusive = false;
		GameController.instance.extraBallsShown = true;
        // Both click guards and the exclusive flag are re-armed each time the offer opens, so a
        // reopen after the event or undo flow accepts input again.
        buyButtonAlreadyClicked = false;
        closeContinueButtonAlreadyClicked = false;
        // Paired with SetFakeCoins(false) in OnAnimationEnded, ContinueMoreBalls and
        // CloseContinueButtonClicked.
        GameUIController.Instance.SetFakeCoins(true);


        goalsLeft.GetComponentInChildren<GoalContainer>().SetGoal(GoalContainer.currentStatus);

        NumBalls.text = "+3";
        if (!AppConfig.Instance.SimpleContinue)
        {
            gameObject.SetActive(true);
            ribbon.SetActive(false);
            frameTopFill.SetActive(false);
            closeContinueButton.gameObject.SetActive(true);
            continueMessage.SetActive(true);
            buyBallsButton.gameObject.SetActive(true);
            buyBallsButton.interactable = true;
            selectBalls.SetActive(true);
            BuyBallsSelector bb = ((BuyBallsSelector)selectBalls.GetComponent<BuyBallsSelector>());
            bb.Reset();
            bb.SetFireballSprite(selectedVirtualInApp);
            goalsLeft.SetActive(true);
            ElmeNex.Core.PersistentSingleton<Overlay>.Instance.Show();
            if (AppConfig.Instance.Quality != QualityLevel.LOW)
            {
                _animator.enabled = true;
                CheckShowHighscores();
                string animationState = AppConfig.Instance.Quality != QualityLevel.LOW ? "Show" : "ShowMoreBalls";
                _animator.Play(animationState);
            }
            else
            {
                _animator.enabled = false;
                leaderboardGO.SetActive(false);
                StartCoroutine(FadePopover(0.0f, 1.0f, false));
            }

        }
        else
        {
            // Mostrar el popup del usuario
            if (ElmeNex.Core.PersistentSingleton<Overlay>.Instance.IsShowed)
            {
                UIController.PopoverAction(default(bool?), GameUIController.Instance.extraBallsPopover.Show);
            }
            else
            {
                UIController.PopoverAction(true, GameUIController.Instance.extraBallsPopover.Show);
            }
            GameUIController.Instance.extraBallsPopover.quantity.text = "+3";
            // With an undo pending, the heart on the extra balls popover is hidden.
            if (undoPending && GameUIController.Instance.extraBallsPopover.heart != null)
            {
                GameUIController.Instance.extraBallsPopover.heart.SetActive(false);
            }
        }

        // Cost.text is written before the deal check because AnimateMoreBallsCost parses its start
        // value from Cost.text.
        if (Cost != null)
        {
            int reducedPrice = InAppsManager.Instance.GetVirtualInAppPrice(selectedVirtualInApp, true);
            Cost.text = reducedPrice.ToString();

            CheckContinueBallsDeal(reducedPrice);
        }
    }

    public void Show(bool levelWon, int numStars, LoseType loseType, bool bonus = false)
    {
        // Never reset in this class, so each instance shows its result once and later calls do
        // nothing.
        if (_alreadyShown)
            return;

        _alreadyShown = true;
        IsHiding = false;
        IsShowing = true;
        gameObject.SetActive(true);

        if (levelWon)
        {
            // The play animator is shown only while the player has not yet reached the level that
            // unlocks SNOWGIES.
            showPlayAnimator = Singleton<SaveManager>.Instance.User.MaxLevel < Level.Instance.UnlockPowerupInLevel(PowerUpType.SNOWGIES);

            // Señalar las estrellas
            star1.transform.rotation = Quaternion.Euler(0, 0, _starRotation);
            star2.transform.rotation = Quaternion.Euler(0, 0, 0);
            star3.transform.rotation = Quaternion.Euler(0, 0, -_starRotation);


            selectBalls.SetActive(false);

            destinationScore.transform.parent.gameObject.SetActive(true);
            continueText.text = Localization.Instance.Get("to_continue");

            continueButton.gameObject.SetActive(true);
            // Retry is not offered on branch -2.
            if (Level.Instance.SelectedLevel.branch != -2)
            {
                retryButton.gameObject.SetActive(true);
            }

            winMessage.gameObject.SetActive(true);
            winMessage.text = Localization.Instance.Get(Level.Instance.GetWinDescription(numStars));

            
            star1img = star1.transform.GetChild(0).GetComponent<Image>();
            star2img = star2.transform.GetChild(0).GetComponent<Image>();
            star3img = star3.transform.GetChild(0).GetComponent<Image>();

            star1img.enabled = false;
            star2img.enabled = false;
            star3img.enabled = false;

            star1particles = star1.transform.GetChild(1).gameObject;
            star2particles = star2.transform.GetChild(1).gameObject;
            star3particles = star3.transform.GetChild(1).gameObject;

            if (AppConfig.Instance.Quality != QualityLevel.LOW)
            {
                if (GameController.instance != null)
                {
                    if (GameController.instance.scoreManager.bonusScore != 0)
                    {
                        StartCoroutine(ShowScore(GameController.instance.scoreManager.Score, GameController.instance.scoreManager.bonusScore));
                        normalLabel.gameObject.SetActive(false);
                    }
                    else
                    {
                        StartCoroutine(ShowScore(GameController.instance.scoreManager.Score, 0));
                        bonusLabel.gameObject.SetActive(false);
                        bonusScoreCounter.text = string.Empty;
                    }
                }
                // Called by method name, so renaming FlipCounterInProgress breaks this silently.
                Invoke("FlipCounterInProgress", 1.0f);
            }
            else
            {
                // En baja calidad mostrar el resultado directamente sin animaciones.
                mainScore.text = GameController.instance.scoreManager.Score.ToString();
                // The score is moved into its panel before the stars are checked, because
                // TransferScore replaces mainScore with a clone.
                TransferScore();
                CheckStars(GameController.instance.scoreManager.Score);
                _animator.enabled = false;

                if (CheckShowHighscores())
                {
                    // Ajusta la posición de los paneles para el leaderboard
                    Vector2 panelPos = (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition;
                    // Shifts the panel and ribbon 200 units left to make room for the leaderboard.
                    // The else branch centres them again.
                    panelPos.x = -200;
                    (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition = panelPos;
                    Vector2 ribbonPos = (ribbon.transform as RectTransform).anchoredPosition;
                    ribbonPos.x = -200;
                    (ribbon.transform as RectTransform).anchoredPosition = ribbonPos;

                    leaderboardGO.SetActive(true);
                }
                else
                {
                    // Ajusta la posición de los paneles para el leaderboard
                    Vector2 panelPos = (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition;
                    panelPos.x = 0;
                    (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition = panelPos;
                    Vector2 ribbonPos = (ribbon.transform as RectTransform).anchoredPosition;
                    ribbonPos.x = 0;
                    (ribbon.transform as RectTransform).anchoredPosition = ribbonPos;

                    leaderboardGO.SetActive(false);
                }



                ribbonImage.transform.localScale = Vector3.one;
                buyBallsButton.gameObject.SetActive(false);
                continueMessage.gameObject.SetActive(false);
                ribbon.SetActive(true);
                goalsLeft.gameObject.SetActive(false);
                closeContinueButton.gameObject.SetActive(false);
                StartCoroutine(FadePopover(0.0f, 1.0f, true));
            }

            // Cargar el prefab si es un evento Ranked
            if (Singleton<EventsManager>.Instance.RankedEvent != null)
            {
                StartCoroutine(Singleton<ABManager>.Instance.LoadAssetAsync<GameObject>(Singleton<EventsManager>.Instance.RankedEvent.prefabsAssetBundle, "LevelPopoverIcon", (asset) =>
                {
                    if (asset != null)
                    {
                        GameObject instance = Instantiate(asset);
                        // On the first win the ranked icon shows stars times multiplierBonus. For
                        // example, 3 stars with a multiplier of 2 shows "+6". Otherwise it shows
                        // the star count.
                        instance.GetComponentInChildren<Text>().text = "+" + (GameController.instance.firstWin ? (Singleton<EventsManager>.Instance.RankedEvent.multiplierBonus * numStars).ToString() : numStars.ToString());
                        instance.transform.SetParent(rankedEventIcon.transform);
                        instance.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                        instance.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
                        instance.transform.localScale = Vector3.one;
                        instance.transform.localRotation = Quaternion.identity;
                        rankedEventIcon.SetActive(true);
                    }
                }));
            }
        }
        else
        {
            ShowLosePanel(loseType);

        }

        leaderboard.LoadEndLevelLeaderboard();

        // ScaleDown removes this handler and ScaleUp adds it back.
        FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent += ReloadLeaderboard;

        inviteButton.gameObject.SetActive(Singleton<AgeGate>.Instance.AgeGatePassed());
        
        if (GameController.instance.recording)
        {
            // While recording, the snowgies are raised 62 units. On a win they are also scaled to
            // 0.9.
            snowgiesRender.transform.localPosition = new Vector3(snowgiesRender.transform.localPosition.x, snowgiesRender.transform.localPosition.y + 62, snowgiesRender.transform.localPosition.z);
            if (levelWon)
            {
                snowgiesRender.transform.localScale = Vector3.one * 0.9f;
            }
            replayKitButton.SetActive(true);

            GameController.instance.replayKitController.StopRecording();

            // This PlayerPrefs flag limits the recording tutorial to once per stored preferences.
            // On a win it is shown after 2.3s instead of 1s.
            int value = PlayerPrefs.GetInt ("ReplayKitTutorial", 0);
			if (value == 0) {
                GameUIController.Instance.ShowReplayKitTutorialPopover(levelWon ? 2.3f : 1);
				PlayerPrefs.SetInt ("ReplayKitTutorial", 1);
			}
		}
    }

    private IEnumerator FadePopover(float fromAlpha, float toAlpha, bool showSnowgies = true, bool gameWon = true)
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = fromAlpha;

        float elapsedTime = 0.0f;
        // Passing showSnowgies false marks them as already shown, so the fade never touches them.
        bool snowgiesShowed = !showSnowgies;
        // The fade lasts 0.15s. The snowgies appear after 0.1s on their first frame, since speed
        // is set to 0.
        while (elapsedTime < 0.15f)
        {
            SetScrollPosition();
            canvasGroup.alpha = Mathf.Lerp(fromAlpha, toAlpha, elapsedTime / 0.15f);
            elapsedTime += Time.deltaTime;
            //When alpha is greater than 0 and the snowgies animator is not alredy enabled, enable it
            if (!snowgiesShowed && elapsedTime > 0.1f)
            {
                _snowgiesAnimator.gameObject.SetActive(true);
                string animation = gameWon ? "Continue" : "LoseLoop";
                _snowgiesAnimator.Play(animation);
                // Si estamos en baja calidad pausar la animacion de los snowgies si no pueden enganchar con la siguiente y además es un win.
                _snowgiesAnimator.speed = 0;
                // indicar que los snowgies ya han sido activados.
                snowgiesShowed = true;
            }
            yield return null;
        }
        //Force alpha to desired alpha at the end of the fade
        canvasGroup.alpha = toAlpha;

        // Fading to zero also deactivates the popover.
        if(toAlpha == 0)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the win panel, with snowgies and continue button.
    /// </summary>
    public void ShowWinPanel()
    {
        _animator.enabled = true;
        _snowgiesAnimator.gameObject.SetActive(false);

        CheckShowHighscores();

        _animator.SetTrigger("Show");
        leaderboard.content.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Plays the win continue animation.
    /// </summary>
    public void PlayWinContinueAnimation()
    {
        if (_snowgiesAnimator != null)
        {
            if (GameMode.GameWon())
            {
                _snowgiesAnimator.gameObject.SetActive(true);
                _snowgiesAnimator.Play("Win");
                Singleton<QualityBenchmark>.Instance.StartBenchmark("Win");
            }else{
            _snowgiesAnimator.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Transfers the main score to its goal panel location.
    /// </summary>
    public void TransferScore()
    {
        if (!GameMode.GameWon()){
            return;
        }
        // The score text is cloned into the destination panel and the original is destroyed. From
        // here on mainScore refers to the clone. Calling this again clones it again.
        GameObject playerScore = mainScore.gameObject;
        mainScore = Instantiate(playerScore).GetComponent<TextMeshProUGUI>();
        mainScore.transform.position = destinationScore.transform.position;
        mainScore.transform.SetParent(destinationScore.transform.parent, true);
        mainScore.transform.localScale = Vector3.one;
        // Stretches the clone across 28%-74% of the panel width and the bottom 61% of its height,
        // with zero offsets.
        mainScore.rectTransform.anchorMin = new Vector2(0.28f, 0);
        mainScore.rectTransform.anchorMax = new Vector2(0.74f, 0.61f);
        mainScore.rectTransform.offsetMin = Vector2.zero;
        mainScore.rectTransform.offsetMax = Vector2.zero;
        Destroy(playerScore);
    }

    /// <summary>
    /// Shows the lose panel.
    /// </summary>
    public void ShowLosePanel(LoseType loseType)
    {
        _animator.enabled = true;
        continueButton.gameObject.SetActive(true);
        selectBalls.SetActive(false);
        
        goalsLeft.SetActive(true);


        _snowgiesAnimator.gameObject.SetActive(true);

        // The heart shown for a lost life is hidden while lives are infinite.
        failedHeart.gameObject.SetActive(!Singleton<LivesSystem>.Instance.HasInfiteLives);

        loseMessage.text = Localization.Instance.Get(Level.Instance.GetLoseDescription(loseType));

        goalsLeft.GetComponentInChildren<GoalContainer>().SetGoal(GoalContainer.currentStatus);

        if (AppConfig.Instance.Quality != QualityLevel.LOW)
        {
            _snowgiesAnimator.Play("Lose");
            CheckShowHighscores();

            // Si no es un caso especial usar la animacion original si es un SlipperyHand usar la animacion de que salga el botón de continue directamente.
            if (!_showSimpleLose && loseType == LoseType.NO_MORE_BALLS)
            {
                _animator.SetTrigger("Show");
            }
            else
            {
                
                _animator.SetTrigger("Show");
                // Layer 0 restarts at the lose elements. Layer 1 jumps to normalized time 1, so
                // the ribbon is already hidden.
                _animator.Play("ShowLoseElements", 0, 0);
                _animator.Play("RibbonHide", 1, 1);
            }
        }
        else
        {
            // Modificar alpha para mostrar el panel y el leaderboard inicial
            _animator.enabled = false;
            GetComponent<CanvasGroup>().alpha = 0.0f;

            // Ajustar la posicion de los labels de los jugadores
            if (CheckShowHighscores())
            {
                // Ajusta la posición de los paneles para el leaderboard
                Vector2 panelPos = (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition;
                panelPos.x = -200;
                (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition = panelPos;

                leaderboardGO.SetActive(true);
            }
            else
            {
                // Ajusta la posición de los paneles para el leaderboard
                Vector2 panelPos = (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition;
                panelPos.x = 0;
                (panelParent.transform.GetChild(1) as RectTransform).anchoredPosition = panelPos;

                leaderboardGO.SetActive(false);
            }

            // Ajustar el resto de elementos del popup
            buyBallsButton.gameObject.SetActive(false);
            continueMessage.SetActive(false);
            closeContinueButton.gameObject.SetActive(false);
            loseMessage.gameObject.SetActive(true);
            ribbon.SetActive(false);

            // gameWon false makes the fade start the snowgies on LoseLoop. They are frozen there
            // by FadePopover.
            StartCoroutine(FadePopover(0, 1, true, false));
        }

        continueText.text = Localization.Instance.Get("try_again");
    }

    /// <summary>
    /// Animates the counter so it lingers on the star thresholds. scores must be ascending, or the
    /// segment lengths go negative. adjustedScore pulls the total toward the third threshold so the
    /// three star segments get more of the time. Example with finalScore 10000, thresholds
    /// 2000/5000/8000 and duration 2.4: adjustedScore is about 9106, the stars are reached at about
    /// 0.53s, 1.32s and 2.11s, and the last 0.29s runs 8000 to 10000 linearly.
    /// </summary>
    private int CalculateAdjustedScore(int finalScore, int bonusScore, float elapsedTime, float duration)
    {
        // Prioridad a llegar a los scores de las estrellas antes en vez de finalScore
        float num1 = finalScore;
        float num1s1 = Mathf.Min(finalScore, Level.Instance.SelectedLevel.scores[0]);
        float num1s2 = Mathf.Min(finalScore, Level.Instance.SelectedLevel.scores[1]);
        float num1s3 = Mathf.Min(finalScore, Level.Instance.SelectedLevel.scores[2]);
        // When finalScore is at or below scores[2], the square root is of zero, so adjustedScore
        // equals finalScore and the star segments fill the whole duration.
        float adjustedScore = Mathf.Lerp(finalScore, num1s3, Mathf.Sqrt((finalScore - num1s3) / finalScore));

        float num2 = (num1s1 / adjustedScore) * duration;
        float num3 = (num1s2 / adjustedScore) * duration - num2;
        float num4 = (num1s3 / adjustedScore) * duration - num3 - num2;
        float num5 = num2 + num3 + num4;

        if (elapsedTime <= 0)
        {
            num1 = 0;
        }
        else if (elapsedTime <= num2)
        {
            num1 = starFillCurve.Evaluate(elapsedTime / num2) * num1s1;
        }
        else if (elapsedTime <= (num2 + num3))
        {
            num1 = starFillCurve.Evaluate((elapsedTime - num2) / num3) * (num1s2 - num1s1) + num1s1;
        }
        else if (elapsedTime <= num5)
        {
            num1 = (starFillCurve.Evaluate((elapsedTime - num3 - num2) / num4)) * (num1s3 - num1s2) + num1s2;
        }
        else if (duration > num5)
        {
            num1 = num1s3 + (finalScore - num1s3) * (elapsedTime - num5) / (duration - num5);
        }

        return ((int)num1);
    }

    private void FlipCounterInProgress()
    {
        _counterInProgress = !_counterInProgress;
    }

    /// <summary>
    /// Shows the score with an increment animation.
    /// </summary>
    /// <returns>The score.</returns>
    /// <param name="score">Score.</param>
    /// <param name="bonusScore">Bonus score.</param>
    private IEnumerator ShowScore(int score, int bonusScore)
    {
        _animator.enabled = true;

        if (bonusScore != 0)
        {
            _animator.SetTrigger("Bonus");
        }
        else
        {
            _animator.SetTrigger("NonBonus");
        }

        mainScore.text = string.Empty;
        bonusScoreCounter.text = '+' + bonusScore.ToString();

        yield return new WaitForSeconds(1.0f);

        // The score container gets the base score now and the full score only when the bonus pass
        // starts.
        GameController.instance.scoreManager.scoreContainer.SetScore(score - bonusScore);
        SoundManager.Instance.PlayFxLoopSound(SoundManager.Instance.fillingScore);
        //Number of seconds we would like to animate the counter over, and how many times we would like it to update per second (so the number flips)
        float duration = 2.4f;

        //Record the time we began this animation, used to calculate the counters position once elapsed time has progressed
        float _cachedTime = Time.time;
        int i = 0;
        // The first pass runs only for the base score's share of the 2.4s. For example, score
        // 10000 with bonus 2000 stops at 1.92s, and the bonus pass continues along the same curve.
        while ((Time.time - _cachedTime) < duration * ((score - bonusScore) / (float)score))
        {
            i = CalculateAdjustedScore(score, bonusScore, Time.time - _cachedTime, duration);
            mainScore.text = i.ToString();
            CheckStars(i);

            //Force the animator to the end of the animation if the player skip it
            if ((Time.time - _cachedTime) > 1.2f)
            {
                // Freezes the popover animation after 1.2s. Speed is set back to 1 only at the end
                // of this coroutine.
                _animator.speed = 0;
            }

            yield return null;
        }

        mainScore.text = (score - bonusScore).ToString();


        SoundManager.Instance.StopFxLoopSound();

        if (bonusScore != 0)
        {
            _animator.speed = 0;

            float waitTime = 1.0f;

            yield return new WaitForSeconds(waitTime);
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.bonusScoreAppear);



            SoundManager.Instance.PlayFxLoopSound(SoundManager.Instance.fillingScore);
            GameController.instance.scoreManager.scoreContainer.SetScore(score);
            // Subtracting waitTime removes the 1s pause, so the elapsed time picks up where the
            // first loop stopped. The bonus count continues the curve instead of restarting it. If
            // score is 0, both while conditions compare against NaN and the loops are skipped.
            while ((Time.time - _cachedTime - waitTime) < duration)
            {
                i = CalculateAdjustedScore(score, bonusScore, Time.time - _cachedTime - waitTime, duration);
                // Shows the part of the bonus not yet counted into mainScore. It goes blank once
                // the counter reaches the total.
                if ((score - i) > 0)
                    bonusScoreCounter.text = '+' + (score - i).ToString();
                else
                    bonusScoreCounter.text = string.Empty;

                mainScore.text = i.ToString();
                CheckStars(i);
                yield return null;
            }

            bonusLabel.text = string.Empty;
            bonusScoreCounter.text = string.Empty;
            SoundManager.Instance.StopFxLoopSound();
        }

        CheckStars(score);

        _animator.speed = 1;
        mainScore.text = score.ToString();
    }

    /// <summary>
    /// Checks the stars depending on the total score.
    /// </summary>
    /// <param name="score">Score.</param>
    private void CheckStars(int score)
    {
        // Stars are checked from highest to lowest. Each star's particles and sound fire only
        // once, guarded by activeSelf. At LOW quality particles are never enabled, so no star
        // sound plays.
        if (score >= Level.Instance.SelectedLevel.scores[2])
        {
            star3img.enabled = true;
            if (!star3particles.activeSelf && AppConfig.Instance.Quality != QualityLevel.LOW)
            {
                star3particles.SetActive(true);
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.starCollectedPopover[2]);
            }
        }

        if (score >= Level.Instance.SelectedLevel.scores[1])
        {
            star2img.enabled = true;
            if (!star2particles.activeSelf && AppConfig.Instance.Quality != QualityLevel.LOW)
            {
                star2particles.SetActive(true);
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.starCollectedPopover[1]);
            }
        }

        if (score >= Level.Instance.SelectedLevel.scores[0])
        {
            star1img.enabled = true;
            if (!star1particles.activeSelf && AppConfig.Instance.Quality != QualityLevel.LOW)
            {
                star1particles.SetActive(true);
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.starCollectedPopover[0]);
            }
        }
        

        // Keeps the ribbon image behind the stars.
        ribbonImage.transform.SetAsFirstSibling();
    }

    /// <summary>
    /// Restore the game to continue playing after a lose
    /// </summary>
    private void ContinueMoreBalls()
    {
        _undoPending = false;
        GameUIController.Instance.SetFakeCoins(false);


        if (!AppConfig.Instance.SimpleContinue)
        {
            // Ocultar los elementos del override, por debajo del popaup.
            Overlay.Instance.Hide();

            if (AppConfig.Instance.Quality != QualityLevel.LOW)
            {
                Hide();
            }
            else
            {
                StartCoroutine(FadePopover(1.0f, 0.0f, false));
            }
        }
        else
        {
            // Ocultar el popup
            UIController.PopoverAction(false, GameUIController.Instance.extraBallsPopover.Hide);
        }

        BuyBallsSelector buySelector = selectBalls.GetComponent<BuyBallsSelector>();
        int numBalls;
        // Selector position to ball count: 0 gives 5, 1 gives 3, anything else gives 1. This must
        // match the pack keys chosen in OnMoreBallsChanged.
        if (buySelector.currentPosition == 1)
        {
            numBalls = 3;
        }
        else if(buySelector.currentPosition == 0)
        {
            numBalls = 5;
        }
        else
        {
            numBalls = 1;
        }

        // The pack key is forwarded only when it has an entry in ContinuesBoosters. Otherwise an
        // empty string is sent.
        Messenger.Broadcast("CloseMoreBallsPopUp", true, false, numBalls, AppConfig.Instance.ContinuesBoosters.ContainsKey(selectedVirtualInApp) ? selectedVirtualInApp : string.Empty);

        if (Level.Instance.SelectedLevel.IsWeekendEvent)
        {
            AnalyticsManager.Instance.GameAction(Singleton<EventsManager>.Instance.WeekendEvent.GetAnalyticsContext(), "challenge_soft_fail", Mathf.Round(GameController.instance.gameMode.GetRemainingGoalsPercentage()).ToString(), GameController.instance.powerupsUsed.ToString(), Level.Instance.SelectedLevel.number, string.Empty);
            AnalyticsManager.Instance.GameAction(Singleton<EventsManager>.Instance.WeekendEvent.GetAnalyticsContext(), "challenge_use_powerup", "continueMoreBalls" + numBalls + "_" + GameController.instance.BallAttempts, Mathf.Round(GameController.instance.gameMode.GetRemainingGoalsPercentage()).ToString(), Level.Instance.SelectedLevel.number, string.Empty);
        }
        else
        {
            AnalyticsManager.Instance.GameAction(GameController.playWithSnowgies ? "snowgies" : "no_snowgies", "soft_fail", Mathf.Round(GameController.instance.gameMode.GetRemainingGoalsPercentage()).ToString(), GameController.instance.powerupsUsed.ToString(), Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), string.Empty);
            AnalyticsManager.Instance.GameAction(GameController.playWithSnowgies ? "snowgies" : "no_snowgies", "use_powerup", "continueMoreBalls" + numBalls + "_" + GameController.instance.BallAttempts, Mathf.Round(GameController.instance.gameMode.GetRemainingGoalsPercentage()).ToString(), Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), string.Empty);
        }
    }

    public void ScaleDown()
    {
        FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent -= ReloadLeaderboard;

        if (_animator != null)
            _animator.enabled = false;

        // Stops any score count, fade or scale still running before shrinking.
        StopAllCoroutines();
        StartCoroutine(ScaleCoroutine(Vector3.zero));
    }

    public void ScaleUp()
    {
        FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent += ReloadLeaderboard;
        // Re-arms the continue button each time the popover is scaled back up.
        GameUIController.Instance.continueButtonAlreadyClicked = false;

        StopAllCoroutines();
        StartCoroutine(ScaleUpCoroutine());
    }

    private IEnumerator ScaleUpCoroutine()
    {
        // Waits for the scale to finish before marking the text meshes dirty.
        yield return StartCoroutine(ScaleCoroutine(Vector3.one));

        //Fix para arreglar algunos desajustes en el textmeshpro al activar el elemento desde el panel
        TextMeshProUGUI[] textMeshes = gameObject.GetComponentsInChildren<TextMeshProUGUI>();
        if (textMeshes != null)
        {
            for (int i = 0; i < textMeshes.Length; ++i)
            {
                textMeshes[i].SetAllDirty();
            }
        }
    }

    private IEnumerator ScaleCoroutine(Vector3 target)
    {
        Transform _transform = transform;
        float accum = 0;
        float duration = 0.16f;
        // Lerp clamps its factor at 1 and the scale is snapped to target afterwards, so a frame
        // overshooting 0.16s is harmless.
        float percent = 1.0f / duration;

        Vector3 original = _transform.localScale;
        while (accum < duration)
        {
            accum += Time.deltaTime;
            _transform.localScale = Vector3.Lerp(original, target, accum * percent);
            yield return null;
        }

        _transform.localScale = target;
    }

    private void OnMoreBallsChanged()
    {
        BuyBallsSelector buySelector = selectBalls.GetComponent<BuyBallsSelector>();
        if (buySelector.currentPosition == 1)
        {
            // Must match the ball counts mapped in ContinueMoreBalls for the same selector
            // positions.
            selectedVirtualInApp = "continueMoreBalls3_" + GameController.instance.BallAttempts.ToString();
        }
        else if(buySelector.currentPosition == 0)
        {
            selectedVirtualInApp = "continueMoreBalls5_" + GameController.instance.BallAttempts.ToString();
        }
        else
        {
            selectedVirtualInApp = "continueMoreBalls1_" + GameController.instance.BallAttempts.ToString();
        }

        buySelector.SetFireballSprite(selectedVirtualInApp);

        // Cost.text is not reset here, so the price animates from whatever is on screen.
        if (Cost != null)
        {
            int reducedPrice = InAppsManager.Instance.GetVirtualInAppPrice(selectedVirtualInApp, true);

            // Busqueda de si existe virtual in app y si cumple la condición para mostrar el precio reducido.
            CheckContinueBallsDeal(reducedPrice);
        }
    }

    private void CheckContinueBallsDeal(int reducedPrice)
    {
        // Busqueda de si existe virtual in app y si cumple la condición para mostrar el precio reducido.
        int totalPrice = InAppsManager.Instance.GetVirtualInAppPrice(selectedVirtualInApp, false);

        int target = totalPrice;
        RectTransform priceRT = Cost.GetComponent<RectTransform>();
        // Si las dos cantidades son diferentes, activar la oferta
        if (totalPrice != reducedPrice)
        {
            // Si la oferta cumple la condición, ponerla en pantalla
            string context = InAppsManager.Instance.GetVirtualInAppOfferCondition(selectedVirtualInApp);
            Dictionary<string, int> values = new Dictionary<string, int>();
            values["numLoses"] = GameController.Tries;
            // This is the same condition and input that Buy evaluates when it passes activeOffer.
            // The discount shown and the price charged agree only while the two stay identical.
            if (BusinessRules.Instance.CheckCondition(context, values))
            {
                ContinueNormalPrice.text = totalPrice.ToString();
                // The percentage is floored. For example, total 100 and reduced 70 shows "30%".
                continueDiscount.text = string.Format("{0}%", Mathf.FloorToInt((1.0f - ((float)reducedPrice / (float)totalPrice)) * 100.0f));

                continueDeal.SetActive(1f);
                target = reducedPrice;

                // Moves the price 20 units right to make room for the normal price shown beside
                // it. Every other branch puts it back at zero.
                priceRT.anchoredPosition = new Vector2(20f, 0f);
                ContinueNormalPrice.gameObject.SetActive(true);
            }
            else
            {
                continueDeal.SetActive(0f);
                priceRT.anchoredPosition = Vector2.zero;
                ContinueNormalPrice.gameObject.SetActive(false);
            }
        }
        // Si totalPrice y reducedPrice son iguales quitar la oferta
        else
        {
            continueDeal.SetActive(0f);
            priceRT.anchoredPosition = Vector2.zero;
            ContinueNormalPrice.gameObject.SetActive(false);
        }

        if (!AppConfig.Instance.SimpleContinue)
        {
            // With SimpleContinue this object is never activated by OnShowMoreBallsPopUp. The
            // coroutine is hosted on the visible extraBallsPopover, because Unity refuses to start
            // a coroutine on an inactive GameObject.
            StartCoroutine(AnimateMoreBallsCost(target));
        }
        else
        {
            GameUIController.Instance.extraBallsPopover.StartCoroutine(AnimateMoreBallsCost(target));
        }
    }

    private IEnumerator AnimateMoreBallsCost(int target)
    {
        // Cost.text must hold a plain integer here. Callers leave the previously shown price in
        // it, so the count starts from that value.
        int current = int.Parse(Cost.text);
        float timer = 0;
        while (timer < 0.2f)
        {
            Cost.text = ((int)(current + (timer / 0.2f * (target - current)))).ToString();
            timer += Time.deltaTime;
            yield return null;
        }

        Cost.text = ((int)target).ToString();
    }

    //This function determines if is necessary to show leaderboard after end the level
    //It does not show leaderboard when lifes are 0
    protected override bool CheckShowHighscores()
    {
        bool name = false;

        // No leaderboard during the tutorial, when MaxLevel is below 6 and level (1,5) exists with
        // no score yet, or in weekend events. The animator flag and the close button follow the
        // result.
        if ((Singleton<SaveManager>.Instance.User.MaxLevel < 6 && Level.Instance.GetLevel(1, 5) != null && Level.Instance.GetLevel(1, 5).maxScore <= 0) ||
            Level.Instance.SelectedLevel.IsWeekendEvent)  // The leaderboard is not shown in the tutorial
        {
            _animator.SetBool("ShowHighscores", false);
            closeNoHighscoresButton.SetActive(true);
            return name;
        }

        _animator.SetBool("ShowHighscores", true);
        closeNoHighscoresButton.SetActive(false);

        return				true;
	}


    /// <summary>
    /// Called when player wants to buy snowgies
    /// </summary>
    public void Buy()
    {
        // The selector is locked before the guards so the pack can't change while a purchase is
        // pending. Only PurchaseCanceled unlocks it again.
        selectBalls.GetComponent<BuyBallsSelector> ().Interactable = false;

        if (buyButtonAlreadyClicked)
            return;
        buyButtonAlreadyClicked = true;

        if (!_purchaseInProgress)
        {
            _purchaseInProgress = true;

            InAppsManager.context = "post_game_store";
            // Makes the next back key press be swallowed instead of closing this popover while the
            // store flow is up.
            popUpOverlayed = true;

            // Miramos si se activa la oferta
            string continueCtx = InAppsManager.Instance.GetVirtualInAppOfferCondition(selectedVirtualInApp);
            Dictionary<string, int> continueVal = new Dictionary<string, int>();

            continueVal["numLoses"] = GameController.Tries;

            bool activeOffer = BusinessRules.Instance.CheckCondition(continueCtx, continueVal);


            InAppsManager.Instance.BuyWithVirtualCoin(selectedVirtualInApp, PurchaseDone, PurchaseCanceled, true, activeOffer);
            
        }
        else
        {
            Debug.LogWarning("Se está intentando comprar más bolas y hay una petición anterior no resuelta.");
        }
    }


    void PurchaseDone(string virtualCoinInApp)
    {
        _purchaseInProgress = false;
        buyBallsButton.interactable = false;
        ContinueMoreBalls ();
        popUpOverlayed = false;

        _extraBallsPurchaseResult = null;
    }

    void PurchaseCanceled()
    {
        buyButtonAlreadyClicked = false;
        _purchaseInProgress = false;
        selectBalls.GetComponent<BuyBallsSelector>().Interactable = true;
        popUpOverlayed = false;
        _moreBallsExclusive = false;

        // Only a cancel reports back to the caller. PurchaseDone drops the callback without
        // invoking it.
        if (_extraBallsPurchaseResult != null)
        {
            _extraBallsPurchaseResult();
        }
        _extraBallsPurchaseResult = null;
    }

    /// <summary>
    /// Called when player wants to continue after seeing win feedback
    /// </summary>
    public void ContinueButtonClicked()
    {
		SoundManager.Instance.StopFxLoopSound();
        GameUIController.Instance.ContinueButtonClicked(false);
    }

    /// <summary>
    /// Called when player wants to retry the level
    /// </summary>
    public void RetryButtonClicked()
    {
		SoundManager.Instance.StopFxLoopSound();
        GameUIController.Instance.Retry();
    }
    
    bool buyButtonAlreadyClicked;

    public void BuyBallsButtonClicked()
    {
        BuyBallsButtonClicked(null);
    }

    public void BuyBallsButtonClicked(Action extraBallsPurchaseResult)
    {
        // This flag is shared with CloseContinueButtonClicked, so buying and closing the continue
        // offer exclude each other. It is cleared by OnShowMoreBallsPopUp, by PurchaseCanceled and
        // in the event path without undo.
        if (_moreBallsExclusive)
        {
            return;
        }
        _moreBallsExclusive = true;
        _extraBallsPurchaseResult = extraBallsPurchaseResult;

        if (!AppConfig.Instance.SimpleContinue)
        {
            continueDeal.SetActive(0);
        }

        SoundManager.Instance.PlayClickSound();
        Buy();
    }

    bool closeContinueButtonAlreadyClicked = false;

    /// <summary>
    /// Called when player wants to close the SNOWGIES pop up
    /// </summary>
    public void CloseContinueButtonClicked()
    {
        // The exclusive flag is set before the already-clicked check. A second click returns at
        // either guard.
        if (_moreBallsExclusive)
        {
            return;
        }
        _moreBallsExclusive = true;

        if (closeContinueButtonAlreadyClicked)
            return;

        closeContinueButtonAlreadyClicked = true;

        GameUIController.Instance.SetFakeCoins(false);


        // Weekend events and an active ranked event replace the normal close with the life-loss
        // flow. On this path no CloseMoreBallsPopUp broadcast is sent.
        if ((Level.Instance.SelectedLevel.IsWeekendEvent || (Singleton<EventsManager>.Instance.RankedEvent != null && Singleton<EventsManager>.Instance.RankedEvent.Status == EventFFF2Status.Active)))
        {
            // En eventos semanales mostrar el popup de "pierdes una vida" en vez del popup de snowgies normal
            // Se duplica el flujo de cerrar el actual, mostrar el nuevo y en caso de cerrarlo, mostrar el levelFinished
            Action showLevelFinished = () =>
            {
                // Runs only when the player gives up in the event flow. It fades this popover out,
                // shows the life-lost screen if one exists and requests the level-finished close
                // after a 1.5s delay.
                StartCoroutine(FadePopover(1.0f, 0.0f, false));

                if (GameUIController.Instance.lifeLostScreen != null)
                {
                    GameUIController.Instance.lifeLostScreen.Show();
                }

                GameUIController.Instance.CloseLevelFinishedButtonClicked(1.5f);


                if (AppConfig.Instance.SimpleContinue)
                {
                    // Cerrar el popup
                    UIController.PopoverAction(default(bool?), GameUIController.Instance.extraBallsPopover.Hide, UISound.CANCEL);
                }
                else if (AppConfig.Instance.Quality != QualityLevel.LOW)
                {
                    Hide();
                }
                else
                {
                    StartCoroutine(FadePopover(1.0f, 0.0f, false));
                }
            };

            if (_undoPending)
            {
                if (AppConfig.Instance.SimpleContinue)
                {
                    UIController.PopoverAction(false, GameUIController.Instance.extraBallsPopover.Hide, UISound.CANCEL);
                }
                else
                {
                    // Ocultar los elementos del override, por debajo del popaup.
                    Overlay.Instance.Hide();

                    if (AppConfig.Instance.Quality != QualityLevel.LOW)
                    {
                        Hide();
                    }
                    else
                    {
                        StartCoroutine(FadePopover(1.0f, 0.0f, false));
                    }
                }

                Messenger.Broadcast<bool>("CannonLoseFocus", false);

                // Control is disabled before the undo offer. Declining undo leads to the
                // event-lost popover. From there the player can either finish the level or reopen
                // the extra balls popover.
                GameController.instance.undoSurfacedCount++;
                Messenger.Broadcast<bool>("EnableControl", false);

                GameUIController.Instance.ShowUndo(() =>
                {
                    Messenger.Broadcast<bool>("CannonLoseFocus", true);
                    GameUIController.Instance.ShowEventLostPopover(showLevelFinished, () =>
                    {
                        // Reabrir el popup de más bolas
                        Messenger.Broadcast<bool>("ShowMoreBallsPopUp", false);

                        Messenger.Broadcast<bool>("CannonLoseFocus", true);
                    });
                });
            }
            else
            {
                // Both click guards are reset because the event-lost popover can send the player
                // back to this offer.
                _moreBallsExclusive = false;
                closeContinueButtonAlreadyClicked = false;
                popUpOverlayed = true;
                GameUIController.Instance.ShowEventLostPopover(showLevelFinished);
            }
        }
        else
        {
            if (_undoPending)
            {
                // Makes the next ShowLosePanel skip straight to the lose elements instead of
                // replaying the full intro.
                _showSimpleLose = true;
               
                if (AppConfig.Instance.SimpleContinue)
                {
                    UIController.PopoverAction(false, GameUIController.Instance.extraBallsPopover.Hide, UISound.CANCEL);
                }
                else
                {
                    // Ocultar los elementos del override, por debajo del popaup.
                    Overlay.Instance.Hide();

                    if (AppConfig.Instance.Quality != QualityLevel.LOW)
                    {
                        Hide();
                    }
                    else
                    {
                        StartCoroutine(FadePopover(1.0f, 0.0f, false));
                    }
                }
            }
            else if (AppConfig.Instance.SimpleContinue)
            {
                _showSimpleLose = true;   
                // Cerrar el popup
                UIController.PopoverAction(default(bool?), GameUIController.Instance.extraBallsPopover.Hide, UISound.CANCEL);
            }
            else
            {
                // Restaurar el estado de los snowgies
                continueDeal.SetActive(0);
                _snowgiesAnimator.gameObject.SetActive(true);

                if (AppConfig.Instance.Quality != QualityLevel.LOW)
                {
                    _snowgiesAnimator.Play("Lose");
                }
                else
                {
                    _snowgiesAnimator.Play("LoseLoop");
                    _snowgiesAnimator.speed = 0;
                }
            }

            // Must run before _undoPending is cleared below, since its current value is part of
            // the message.
            Messenger.Broadcast("CloseMoreBallsPopUp", false, _undoPending, 0, string.Empty);
        }

        // Cleared on every path so a later reopen starts without a pending undo unless the
        // broadcast sets it again.
        _undoPending = false;
    }

    /// <summary>
    /// Called when player wants to close the reward pop up
    /// </summary>
    public void CloseButtonClicked()
    {
		SoundManager.Instance.StopFxLoopSound();
        // The level-finished close waits 0.1s.
        GameUIController.Instance.CloseLevelFinishedButtonClicked(0.1f);        
    }

    /// <summary>
    /// Called when player wants to invite friends
    /// </summary>
    public void InviteButtonClicked()
    {
        // Makes the next back key press be swallowed while the invite flow is open.
        popUpOverlayed = true;
        UIController.Instance.InviteFriendsButtonClicked();
    }

    
    protected void SidePanelSlides()
    {
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.sidePanelSlides);
        if (animateHighscores)
        {
            leaderboard.StartLeaderboardAnimation();
        }
        else
        {
            SetScrollPosition();
            scrollRect.enabled = true;
        }
    }


    public void FixInviteButtonScale()
    {
    }
}
