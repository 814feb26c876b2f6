/*
 * Keeps the player's power-up stock, by type, in the user data held by SaveManager. AddPowerUp
 * adds to the matching counter, reports the gain to analytics and broadcasts PowerUpsAdded with
 * the type, and PowerUpsAvailable reads the same counters. GetInApp maps each type to its in-app
 * product string, and GetPluralTranslationKey maps it to its plural translation key.
 */
using UnityEngine;

public class PowerUpsManager : Singleton<PowerUpsManager>
{
    /// <summary>
    /// amount is added as given, so a negative amount lowers the stock; a type with no case changes
    /// no counter but is still reported and broadcast.
    /// </summary>
    public void AddPowerUp(PowerUpType type, int amount)
    {
        switch (type)
        {
            case PowerUpType.SNOWGIES:
                Singleton<SaveManager>.Instance.User.SnowgiesPowerUps += amount;
                break;

            case PowerUpType.SUPER_AIM:
                Singleton<SaveManager>.Instance.User.SuperAimPowerUps += amount;
                break;

            case PowerUpType.UNDO:
                Singleton<SaveManager>.Instance.User.UndoPowerUps += amount;
                break;

            case PowerUpType.BOOSTERS_PACK:
                Singleton<SaveManager>.Instance.User.BoostersPackPowerUps += amount;
                break;

            case PowerUpType.SUN_BLAST:
                Singleton<SaveManager>.Instance.User.SunBlastPowerUps += amount;
                break;

            case PowerUpType.FIREBALL:
                Singleton<SaveManager>.Instance.User.FireballPowerUps += amount;
                break;

            case PowerUpType.GROWING_BALL_PRE_LEVEL:
                Singleton<SaveManager>.Instance.User.GrowingBallPreLevelPowerUps += amount;
                break;

            case PowerUpType.DOUBLE_BALL_PRE_LEVEL:
                Singleton<SaveManager>.Instance.User.DoubleBallPreLevelPowerUps += amount;
                break;

            case PowerUpType.FIREBALL_PRE_LEVEL:
                Singleton<SaveManager>.Instance.User.FireballPreLevelPowerUps += amount;
                break;
        }

        // Reported against Level.Instance.SelectedLevel, with the type's enum name as the label.
        Singleton<AnalyticsManager>.Instance.EarnPowerup(Level.Instance.SelectedLevel, type.ToString());
        // Broadcast after the counter changes, so listeners that read PowerUpsAvailable see the
        // new value.
        Messenger.Broadcast<PowerUpType>("PowerUpsAdded", type);
    }

    public int PowerUpsAvailable(PowerUpType type)
    {
        switch (type)
        {
            case PowerUpType.SNOWGIES:
                return Singleton<SaveManager>.Instance.User.SnowgiesPowerUps;
            case PowerUpType.SUPER_AIM:
                return Singleton<SaveManager>.Instance.User.SuperAimPowerUps;
            case PowerUpType.UNDO:
                return Singleton<SaveManager>.Instance.User.UndoPowerUps;
            case PowerUpType.BOOSTERS_PACK:
                return Singleton<SaveManager>.Instance.User.BoostersPackPowerUps;
            case PowerUpType.SUN_BLAST:
                return Singleton<SaveManager>.Instance.User.SunBlastPowerUps;
            case PowerUpType.FIREBALL:
                return Singleton<SaveManager>.Instance.User.FireballPowerUps;
            case PowerUpType.GROWING_BALL_PRE_LEVEL:
                return Singleton<SaveManager>.Instance.User.GrowingBallPreLevelPowerUps;
            case PowerUpType.DOUBLE_BALL_PRE_LEVEL:
                return Singleton<SaveManager>.Instance.User.DoubleBallPreLevelPowerUps;
            case PowerUpType.FIREBALL_PRE_LEVEL:
                return Singleton<SaveManager>.Instance.User.FireballPreLevelPowerUps;

            default:
                // Types without a counter report zero.
                return 0;
        }
    }

    public string GetInApp(PowerUpType type)
    {
        switch (type)
        {
            case PowerUpType.SNOWGIES:
                return "snowgiesPowerUp";

            case PowerUpType.SUPER_AIM:
                return "superAimPowerUp";

            case PowerUpType.UNDO:
                return "undoPowerUp";

            case PowerUpType.BOOSTERS_PACK:
                return "boostersPackPowerUp";

            case PowerUpType.SUN_BLAST:
                return "sunBlastPowerUp";

            case PowerUpType.FIREBALL:
                return "fireballPowerUp";

            case PowerUpType.GROWING_BALL_PRE_LEVEL:
                return "growingBallPreLevelPowerUp";

            case PowerUpType.DOUBLE_BALL_PRE_LEVEL:
                return "doubleBallPreLevelPowerUp";

            case PowerUpType.FIREBALL_PRE_LEVEL:
                return "fireballPreLevelPowerUp";

            default:
                // Any other type falls back to the fireball product string.
                return "fireballPowerUp";
        }
    }

    public string GetPluralTranslationKey(PowerUpType type)
    {
        string resultKey = string.Empty;
        switch (type)
        {
            case PowerUpType.BOOSTERS_PACK:
                resultKey = "boosterspacks";
                break;

            case PowerUpType.DOUBLE_BALL_PRE_LEVEL:
                resultKey = "doubleballs";
                break;

            // The plain and pre-level fireball share one key.
            case PowerUpType.FIREBALL:
            case PowerUpType.FIREBALL_PRE_LEVEL:
                resultKey = "fireballs";
                break;

            case PowerUpType.GROWING_BALL_PRE_LEVEL:
                resultKey = "growingballs";
                break;

            case PowerUpType.SUN_BLAST:
                resultKey = "sunblasts";
                break;

            case PowerUpType.SUPER_AIM:
                resultKey = "superaims";
                break;

            default:
                // UNDO and SNOWGIES have no case of their own, so both get this key, as does any
                // other type.
                resultKey = "snowgiespowerups";
                break;
        }

        return resultKey;
    }
}
