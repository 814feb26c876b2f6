/*
 * Picks a background configuration for the selected level and loads its sprites. Event levels load
 * from the weekend event's asset bundle; other levels load from resources chosen by branch or
 * level number. BackgroundConfig holds one such set, filled from a parsed dictionary or from the
 * inspector. After loading, Start assigns the sprites, switches off optional scenery the config
 * forbids and tints the shadow material by season. Finally it raises the static LoadedCorrectly
 * flag that other code can wait on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class BackgroundConfig
{
	public int maxLevel;
	public int branch;
	public string holesBackgroundPath;
	public string holesForegroundPath;
	public string backgroundPath;
	public bool summer;
	
	public bool divisors = true;
	public bool snow = true;
	public bool bird = true;

	/// <summary>
	/// Missing keys keep their field defaults; a null dictionary leaves every field at its default,
	/// with divisors, snow and bird on.
	/// </summary>
	public BackgroundConfig(Dictionary<string, object> bgConfig)
	{
		if(bgConfig == null)
		{
			return;
		}

		if(bgConfig.ContainsKey("maxLevel"))
		{
			// Numbers are unboxed as long before narrowing, since a boxed long cannot be unboxed
			// straight to int; any other boxed type throws here.
			maxLevel = (int)(long)bgConfig["maxLevel"];
		}
		if(bgConfig.ContainsKey("branch"))
		{
			branch = (int)(long)bgConfig["branch"];
		}
		if(bgConfig.ContainsKey("holesBackgroundPath"))
		{
			holesBackgroundPath = bgConfig["holesBackgroundPath"] as string;
		}
		if(bgConfig.ContainsKey("holesForegroundPath"))
		{
			holesForegroundPath = bgConfig["holesForegroundPath"] as string;
		}
		if(bgConfig.ContainsKey("backgroundPath"))
		{
			backgroundPath = bgConfig["backgroundPath"] as string;
		}
		if(bgConfig.ContainsKey("summer"))
		{
			summer = (bool)bgConfig["summer"];
		}
		if(bgConfig.ContainsKey("divisors"))
		{
			divisors = (bool)bgConfig["divisors"];
		}
		if(bgConfig.ContainsKey("snow"))
		{
			snow = (bool)bgConfig["snow"];
		}
		if(bgConfig.ContainsKey("bird"))
		{
			bird = (bool)bgConfig["bird"];
		}
	}
}


public class Backgrounds : MonoBehaviour
{
	public BackgroundConfig[] backgroundConfigs;
	public BackgroundConfig defaultBranchBackgroundConfig;

	public SpriteRenderer leftBackground;
	public SpriteRenderer rightBackground;
	public SpriteRenderer centerBackground;
	public SpriteRenderer holesBackground;
	public SpriteRenderer holesForeground;

	public GameObject divisors;
	public HolesShine divisorsShine;

	public GameObject snow;
	public GameObject bird;
	public GameObject ambientBeach;
	public GameObject sunFlare;

	public MeshRenderer elsaShadow;
	public Color winterShadowColor;
	public Color summerShadowColor;

	public IntroTutorial introTutorial;
	public Animator board;

	/// <summary>
	/// False from the start of loading until every sprite is assigned, and again once this object
	/// is destroyed.
	/// </summary>
	public static bool LoadedCorrectly { get; private set; }
	
	private IEnumerator Start()
	{
		LoadedCorrectly = false;

		// Below top quality, and with no tutorial on the level, introTutorial.BackgroundsLoaded is
		// called before loading begins.
		if(AppConfig.Instance.Quality != QualityLevel.HIGH && 
		   Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex) == Tutorials.NONE)
		{
			introTutorial.BackgroundsLoaded(board);
		}

		Sprite[] sprites = null;
		Sprite holesBg = null;
		Sprite holesFg = null;
		// Fallback used when nothing below matches a non-branch level.
		BackgroundConfig selectedConfig = backgroundConfigs[0];

		if(Level.Instance.SelectedLevel.IsWeekendEvent)
		{
			selectedConfig = EventsManager.Instance.WeekendEvent.gameConfig;

			// Each event asset loads only when its path is set.
			if(!string.IsNullOrEmpty(selectedConfig.backgroundPath))
			{
				yield return ABManager.Instance.LoadAssetWithSubAssetsAsync<Sprite>(EventsManager.Instance.WeekendEvent.prefabsAssetBundle.name, selectedConfig.backgroundPath, (Sprite[] _sprites) =>
				{
					sprites = _sprites;
				});
			}
			if(!string.IsNullOrEmpty(selectedConfig.holesBackgroundPath))
			{
				yield return ABManager.Instance.LoadAssetAsync<Sprite>(EventsManager.Instance.WeekendEvent.prefabsAssetBundle, selectedConfig.holesBackgroundPath, (Sprite sprite)=>
				{
					holesBg = sprite;
				});
			}
			if(!string.IsNullOrEmpty(selectedConfig.holesForegroundPath))
			{
				yield return ABManager.Instance.LoadAssetAsync<Sprite>(EventsManager.Instance.WeekendEvent.prefabsAssetBundle, selectedConfig.holesForegroundPath, (Sprite sprite)=>
				{
					holesFg = sprite;
				});
			}
		}
		else
		{
			// Branch levels start from the branch default and take the first config with the same
			// branch number.
			if(Level.Instance.SelectedLevel.branch > 0)
			{
				selectedConfig = defaultBranchBackgroundConfig;
			}

			// Non-branch levels take the first config whose maxLevel is at least the level number,
			// so configs must be in ascending maxLevel order; with maxLevel 20 then 40, level 25
			// gets the second.
			foreach(var config in backgroundConfigs)
			{
				if(Level.Instance.SelectedLevel.branch > 0)
				{
					if(config.branch == Level.Instance.SelectedLevel.branch)
					{
						selectedConfig = config;
						break;
					}
				}
				else if(Level.Instance.SelectedLevel.number <= config.maxLevel)
				{
					selectedConfig = config;
					break;
				}
			}

			yield return ResourcesLoader.LoadAllAsync<Sprite>(selectedConfig.backgroundPath, (Sprite[] _sprites) =>
			{
				sprites = _sprites;
			});
			
			yield return ResourcesLoader.LoadAsync<Sprite>(selectedConfig.holesBackgroundPath, (Sprite sprite) =>
			{
				holesBg = sprite;
			});
			
			yield return ResourcesLoader.LoadAsync<Sprite>(selectedConfig.holesForegroundPath, (Sprite sprite)=>
			{
				holesFg = sprite;
			});					
		}

		// A background must split into exactly three sprites, ordered center, left, right; any
		// other count keeps the scene's sprites.
		if(sprites != null && sprites.Length == 3)
		{
			centerBackground.sprite = sprites[0];
			leftBackground.sprite = sprites[1];
			rightBackground.sprite = sprites[2];
		}

		// An empty path keeps the sprite already in the scene.
		if(!string.IsNullOrEmpty(selectedConfig.holesBackgroundPath))
		{
			holesBackground.sprite = holesBg;
		}

		if(!string.IsNullOrEmpty(selectedConfig.holesForegroundPath))
		{
			holesForeground.sprite = holesFg;
		}

		divisors.SetActive(selectedConfig.divisors);
		// These objects can only stay on or be switched off here, never switched on.
		snow.SetActive(snow.activeSelf && selectedConfig.snow);
		bird.SetActive(bird.activeSelf && selectedConfig.bird);
		ambientBeach.SetActive(ambientBeach.activeSelf && selectedConfig.summer);
		sunFlare.SetActive(sunFlare.activeSelf && selectedConfig.summer);
		
		// sharedMaterial changes the material asset itself, so every renderer using it gets the
		// tint.
		elsaShadow.sharedMaterial.SetColor("_Color", selectedConfig.summer ? summerShadowColor : winterShadowColor);
		
		if(selectedConfig.summer)
		{
			//Remove the transparent ground reflection
			GameObject reflection = GameObject.FindWithTag("GroundReflection");
			if(reflection != null)
			{
				reflection.SetActive(false);
			}
			
			//Apply the specific sprites to shines
			divisorsShine.SetSummerShines();
		}
		
		LoadedCorrectly = true;
	}

	private void OnDestroy()
	{
		// Clears the flag so a later scene does not see a stale true before its own Start runs.
		LoadedCorrectly = false;
	}
}
