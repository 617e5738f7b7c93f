/*
 * Holds ad and reward settings as static fields that other classes read. Each public field that
 * has a private default starts from it and can be changed at runtime.
 */
using System;
using UnityEngine;

public class AdSettings : MonoBehaviour
{
    public static bool AdsDisabled = false;
    /// <summary>
    /// Gameplay count must exceed this before ads show, so 0 means from the first recorded
    /// gameplay.
    /// </summary>
    public static int NumberOfGameplaysToEnable = 0;
    public static bool SaveMeForAdsDisabled = false;

    private const int defaultFreeLivesAmount = 1;
    public static int freeLivesAmount = defaultFreeLivesAmount;
    private const int defaultSpecialFreeLivesAmount= 5;
    public static int specialFreeLivesAmount= defaultSpecialFreeLivesAmount;
    private const int defaultFreeCoinsAmount = 450;
    public static int freeCoinsAmount = defaultFreeCoinsAmount;

    /// <summary>
    /// Hours, minutes, seconds: a five-minute cooldown.
    /// </summary>
    private static readonly TimeSpan defaultSpecialOfferCooldown= new TimeSpan(0, 5, 0);
    public static TimeSpan specialOfferCooldown = defaultSpecialOfferCooldown;

    private const bool defaultIsPremium= false;
    public static bool isPremium = defaultIsPremium;
    
}
