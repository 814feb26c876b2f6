/*
 * Names the kinds of reward a special offer can include.
 */
using UnityEngine;

public enum SpecialOfferElements { Coins, Lives, InfiniteLives, SuperAimPowerUps, BoostersPackPowerUps, SnowgiesPowerUps, FireballPowerups };
