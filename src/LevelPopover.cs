/*
 * Drives a level-info popover: Init picks an animator controller and starting panel scale from the
 * app's quality level, hides the object and subscribes to the "AnimationEnded" message, which
 * OnDestroy unsubscribes. ConfigureSummerSprites reskins the panel depending on whether the
 * selected level's branch is above zero and whether a ranked event is active. CheckShowHighscores
 * drives the animator's "ShowHighscores" flag and the matching close button, and Hide fires the
 * "Hide" trigger. The friends-scores event handler ReloadLeaderboard is removed in both Hide and
 * OnDestroy, and the small protected methods play one-shot sounds or position the leaderboard.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelPopover : Popover
{
     
    /// <summary>
    /// Static, so one value is shared by every popover instance.
    /// </summary>
    public static bool popUpOverlayed = false;
    
    public Text             levelName               = null;
    public GameObject       panelParent             = null;
    public GameObject       ribbon                  = null;
    /// <summary>
    /// Assigned to the animator only for MEDIUM and LOW quality; lightestAnimator below is used
    /// only for LOWEST.
    /// </summary>
    public AnimatorOverrideController      lightAnimator           = null;
    public RuntimeAnimatorController      lightestAnimator           = null;

    public Image            starEmpty1              = null;
    public GameObject       star1                   = null;
    public Image            starEmpty2              = null;
    public GameObject       star2                   = null;
    public Image            starEmpty3              = null;
    public GameObject       star3                   = null;

    public GameObject       frameTopFill            = null;
    public Image            ribbonImage             = null;
    public Image            background              = null;
    public Image            backgroundTopLeft       = null;
    public Image            backgroundTopRight      = null;
    public Image            snowHeap                = null;
    public Sprite           backgroundTopNormal     = null;
    public Sprite           backgroundNormal        = null;
    /// <summary>
    /// Unlike backgroundNormal, this is a resource name loaded from "OnDemand/Sprites/" at runtime,
    /// not an assigned sprite.
    /// </summary>
    public string           snowHeapNormal          = null;
    public Sprite           starEmptyNormal         = null;
    public Sprite           starEmptySummer         = null;
    public Color            ribbonColor;
    public Color            ribbonSummerColor;
    /// <summary>
    /// Base name only: "_left" and "_right" are appended and loaded from
    /// "OnDemand/Sprites/Summer/", so a value "top" loads "top_left" and "top_right".
    /// </summary>
    public string           backgroundTopSummerSprite   = null;
    public string           backgroundSummer            = null;
    public string           snowHeapSummer              = null;

    public LeaderboardUI    leaderboard             = null;
    public GameObject       leaderboardGO           = null;

    public GameObject       closeButton             = null;
    public GameObject       closeNoHighscoresButton = null;
    public GameObject       inviteButton            = null;

    protected Image         star1img;
    protected Image         star2img;
    protected Image         star3img;

    protected GameObject    star1particles;
    protected GameObject    star2particles;
    protected GameObject    star3particles;

    public  Animator        playButtonAnimator;
    /// <summary>
    /// Copied into playButtonAnimator.enabled by ShowPlayButtonParticles; nothing in this class
    /// sets it above false.
    /// </summary>
    protected bool          showPlayAnimator       = false;
    
    public override void    Init()
    {
        // A second call returns here, before base.Init and before a second "AnimationEnded"
        // listener could be added.
        if (initialized) return;

        base.Init();

        // MEDIUM/LOW flatten the panel and use the light controller, LOWEST keeps the scale and
        // uses the lightest controller, and any other quality only flattens the panel.
        if (Singleton<AppConfig>.Instance.Quality == QualityLevel.MEDIUM || Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW)
        {
            // Starts the panel at zero height on the Y axis.
            panelParent.transform.localScale = new Vector3(1, 0, 1);
            _animator.runtimeAnimatorController = null;
            _animator.runtimeAnimatorController = lightAnimator;
        }
        else if (Singleton<AppConfig>.Instance.Quality == QualityLevel.LOWEST)
        {
            _animator.runtimeAnimatorController = null;
            _animator.runtimeAnimatorController = lightestAnimator;
        }
        else
        {
            panelParent.transform.localScale = new Vector3(1, 0, 1);
        }

        gameObject.SetActive(false);
        Messenger.AddListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
    }

    protected virtual void OnDestroy()
    {
        Messenger.RemoveListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);

        // Removing a handler that was never added is a no-op for a C# event, so this is fine even
        // if the leaderboard never subscribed.
        FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent -= ReloadLeaderboard;
  
        // Null checks let this run even when the images were never assigned.
        if(backgroundTopLeft  != null) backgroundTopLeft.sprite = null;
        if(backgroundTopRight != null) backgroundTopRight.sprite = null;
    }

    protected virtual void OnAnimationEnded(Animator animator, AnimatorStateInfo stateInfo)
    {
    }

    public override void    Hide()
    {
        IsHiding = true;
        IsShowing = false;

        FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent -= ReloadLeaderboard;

        // The animator is re-enabled first, since a disabled Animator does not evaluate and the
        // "Hide" trigger would not play.
        if( _animator != null )
        {
            _animator.enabled = true;
            _animator.SetTrigger("Hide");
        }
        
    }

    public override void SetTargetFrameRate()
    {
        // Limits rendering to 30 frames per second while this popover sets the target rate.
        FramerateLimiter.SetTargetFramerate( 30 );
    }
    
    protected virtual bool CheckShowHighscores()
    {
        // Highscores are hidden only when both hold: the user's MaxLevel is below 6 and level (1,
        // 5) has no positive score. For example, MaxLevel 3 with score 0 hides them, while
        // MaxLevel 3 with score 1200 shows them.
        if( Singleton<SaveManager>.Instance.User.MaxLevel < 6 && Level.Instance.GetLevel(1, 5).maxScore <= 0 )
        {
            // The animator flag and the alternate close button are always set together, so the
            // button is visible exactly when highscores are hidden.
            _animator.SetBool("ShowHighscores", false);
            closeNoHighscoresButton.SetActive(true);
            return false;
        }
        
        _animator.SetBool("ShowHighscores", true);
        closeNoHighscoresButton.SetActive(false);
        return true;
    }

    public void ShowPlayButtonParticles()
    {
        playButtonAnimator.enabled = showPlayAnimator;
    }

    protected void ReloadLeaderboard()
    {
        // The concrete subclass picks the load: map popovers load the selected level's board,
        // landscape popovers load the end-level board, and any other type loads nothing.
        if( this is LevelPopoverMap )
            leaderboard.Load(Level.Instance.SelectedLevel.codifiedIndex, true);
        else if( this is LevelPopoverLandscape )
            leaderboard.LoadEndLevelLeaderboard();
    }

    protected void ConfigureSummerSprites()
    {
        // Branch above zero takes the summer skin; zero or below takes the normal skin.
        if( Level.Instance.SelectedLevel.branch > 0 )
        {
            // Each summer asset is replaced only when its name is set, so otherwise the previously
            // assigned sprite stays.
            if(!string.IsNullOrEmpty(backgroundTopSummerSprite))
            {
                backgroundTopLeft.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Summer/" + backgroundTopSummerSprite + "_left" );
                backgroundTopLeft.type = Image.Type.Simple;
                backgroundTopRight.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Summer/" + backgroundTopSummerSprite + "_right" );
                backgroundTopRight.type = Image.Type.Simple;
            }
            
            if(!string.IsNullOrEmpty(backgroundSummer))
            {
                background.sprite = Resources.Load<Sprite>("OnDemand/Sprites/" + backgroundSummer );
                background.type = Image.Type.Simple;
            }
            
            if(!string.IsNullOrEmpty(snowHeapSummer))
            {
                snowHeap.sprite = Resources.Load<Sprite>("OnDemand/Sprites/" + snowHeapSummer );
            }

			// In both skins, a landscape popover shown during a ranked event takes the event's
			// ribbon color instead of the skin's color.
			if( Singleton<EventsManager>.Instance.RankedEvent != null && this is LevelPopoverLandscape )
				ribbonImage.color = Singleton<EventsManager>.Instance.RankedEvent.ribbonColor;
			else
			{
            	ribbonImage.color = ribbonSummerColor;
            }

            // During a ranked event the empty-star placeholders are hidden outright; otherwise
            // they only get the summer sprite, if one is assigned.
            if( Singleton<EventsManager>.Instance.RankedEvent != null )
            {
                starEmpty1.gameObject.SetActive( false );
                starEmpty2.gameObject.SetActive( false );
                starEmpty3.gameObject.SetActive( false );
            }
            else if(starEmptySummer != null)
            {
                starEmpty1.sprite = starEmptySummer;
                starEmpty2.sprite = starEmptySummer;
                starEmpty3.sprite = starEmptySummer;
            }
        }
        else
        {
            if(backgroundTopNormal != null)
            {
                // Normal skin draws the top pieces tiled, while the summer skin draws them as
                // Simple.
                backgroundTopLeft.sprite = backgroundTopNormal;
                backgroundTopLeft.type = Image.Type.Tiled;
                backgroundTopRight.sprite = backgroundTopNormal;
                backgroundTopRight.type = Image.Type.Tiled;
            }

			if( Singleton<EventsManager>.Instance.RankedEvent != null && this is LevelPopoverLandscape )
				ribbonImage.color = Singleton<EventsManager>.Instance.RankedEvent.ribbonColor;
			else
			{
            	ribbonImage.color = ribbonColor;
            }

            if(backgroundNormal != null && background != null)
            {
                background.sprite = backgroundNormal;
                background.type = Image.Type.Tiled;
            }
            
            if(!string.IsNullOrEmpty(snowHeapNormal))
            {
                snowHeap.sprite = Resources.Load<Sprite>("OnDemand/Sprites/" + snowHeapNormal );
            }

            if( Singleton<EventsManager>.Instance.RankedEvent != null )
            {
                starEmpty1.gameObject.SetActive( false );
                starEmpty2.gameObject.SetActive( false );
                starEmpty3.gameObject.SetActive( false );
            }
            else if(starEmptyNormal != null)
            {
                starEmpty1.sprite = starEmptyNormal;
                starEmpty2.sprite = starEmptyNormal;
                starEmpty3.sprite = starEmptyNormal;
            }
        }
    }

    protected void RibbonAppears()
    {
        SoundManager.Instance.PlayOneShot( SoundManager.Instance.ribbonAppears );
    }

    protected void SidePanelSlides()
    {
        SoundManager.Instance.PlayOneShot( SoundManager.Instance.sidePanelSlides );
        // The leaderboard scroll is positioned before the scroll rect is enabled again.
        SetScrollPosition();
        scrollRect.enabled = true;
    }

    protected void StarsAppear()
    {
    }

    protected void HaloAppear()
    {
        SoundManager.Instance.PlayOneShot( SoundManager.Instance.haloAppear );
    }

    protected void Twinkle()
    {
        SoundManager.Instance.PlayOneShot( SoundManager.Instance.twinkle );
    }

    protected void ButtonAppears()
    {
        // Random.Range with int arguments excludes the upper bound, so with three clips the index
        // is 0, 1 or 2.
        SoundManager.Instance.PlayOneShot( SoundManager.Instance.buttonAppears[Random.Range(0,SoundManager.Instance.buttonAppears.Count)] );
    }

    protected void SetScrollPosition()
    {
        leaderboard.SetScroll();
    }
}
