/*
 * Holds the audio clips this scene's sounds are drawn from, set as serialized fields, either as
 * single clips or as lists of variants. On very low and low quality, Awake cuts the normal and
 * goal bounce lists down to their first eight clips and unloads the rest. When the object is
 * destroyed, it clears the SoundManager's reference to it, but only if that reference still points
 * at this instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameSounds : MonoBehaviour
{
    //bounces
    public List<AudioClip> normalBounces;
    public List<AudioClip> goalBounces;

    public List<AudioClip> bouncer;

    public List<AudioClip> snowCovers;
    public List<AudioClip> holeBorders;
    public List<AudioClip> hearts;
    public List<AudioClip> stone;
    public List<AudioClip> snowflakes;

    //sound effects
    public AudioClip growingBallGrows;
    public AudioClip growingBallEffect;
    public AudioClip fireBallEffect;
    public AudioClip doubleBallEffect;
    public AudioClip shockWaveEffect;
    public AudioClip scoreMultiplierEffect;
    public AudioClip gummyBallEffect;
    public AudioClip trollCrystalBounce;
    public AudioClip portalEnteredSound;
    public AudioClip holeCover;
    public AudioClip holeCoverCreak;
    public AudioClip lastHit;
    public AudioClip spiked;
    public AudioClip boundary;
    public AudioClip icicleBreak;
    public AudioClip candy;
    public List<AudioClip> fireMeltsBlock;
    public List<AudioClip> fallsIntoWater;
    public List<AudioClip> fireballFallsIntoWater;
    public List<AudioClip> fallsIntoBucket;
    public List<AudioClip> snowgiesBoxImpact;

    public AudioClip cannonShoots;
    public AudioClip fireBallInScreen;

    public AudioClip torchOff;

    public AudioClip superAimPowerUp;
    public AudioClip undoPowerUp;
    public AudioClip boostersPackPowerUp;

    public AudioClip sunBlastPowerUp;

    public AudioClip finalMagic;

    public AudioClip boardGenerates;
    public AudioClip boosterAppear;
    public AudioClip snowflakeBurst;
    public AudioClip snowgiesBoxIn;
    public AudioClip sunBlastExplodes;
    public AudioClip marshmallowBlows;

    public AudioClip boardCreation;
    public AudioClip cannonCreation;
    public AudioClip sunBlastCreation;
    public AudioClip surpriseBoxOpening;
    public AudioClip windowTile;

    public AudioClip shapeEffect;
    public AudioClip shapeFinalEffect;

    public AudioClip zoomIn;
    public AudioClip zoomOut;

    public AudioClip extraBall;
    public AudioClip specialShot;
    public AudioClip countdown;
    public AudioClip multiplierTravels;

    public AudioClip freeFallAppears;

    public List <AudioClip> starCollectedInGame;


    void Awake()
    {
      // Checked once, at Awake, so the bounce lists are already trimmed before any other code
      // reads them this frame.
      if(Singleton<AppConfig>.Instance.Quality == QualityLevel.VERY_LOW || Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW)
      {
        LimitateBounceSoundQuantity();
      }
    }

#region GENERAL

    void OnDestroy()
    {
        //If destroyed, let sounds manager find a new one.
        if (SoundManager.Instance != null)
        {
            // The reference is cleared only when it is this instance, so a newer GameSounds that
            // has already registered is not dropped.
            if (SoundManager.Instance.GameSounds == this)
            {
                SoundManager.Instance.GameSounds = null;
            }
        }
    }

    /// <summary>
    /// Needs at least eight clips in each bounce list, because GetRange throws an ArgumentException
    /// when the list is shorter. For example, with 12 clips it keeps indices 0 to 7 and unloads the
    /// four at 8 to 11.
    /// </summary>
    public void LimitateBounceSoundQuantity()
    {
        List<AudioClip> tempList = normalBounces.GetRange(0,8);
        // The tail is isolated so that only the clips being dropped are passed to
        // Resources.UnloadAsset. The first eight stay loaded.
        normalBounces = normalBounces.GetRange(8,normalBounces.Count-8);
        foreach(AudioClip audioClip in normalBounces)
        {
            Resources.UnloadAsset(audioClip);
        }
        // The list is rebuilt from the saved first eight, so afterwards it holds exactly those
        // clips, in their original order.
        normalBounces = new List<AudioClip>();
        normalBounces.AddRange(tempList);
        
        tempList = goalBounces.GetRange(0,8);
        goalBounces = goalBounces.GetRange(8,goalBounces.Count-8);
        foreach(AudioClip audioClip in goalBounces)
        {
            Resources.UnloadAsset(audioClip);
        }
        goalBounces = new List<AudioClip>();
        goalBounces.AddRange(tempList);
        tempList = null;        
    }
#endregion
}
