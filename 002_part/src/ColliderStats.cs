/*
 * Sends gameplay and store analytics to Flurry. Awake starts a Flurry session and subscribes the
 * static recorders to GUIController events. Each recorder turns its event arguments into fixed
 * string literals and passes them to one of two generic helpers, which build a parameter
 * dictionary and log it under one event key per category (SAVE_ME or SPECIAL_OFFER). The
 * special-offer used, failed and bought recorders are public static, so other code calls them
 * directly instead of through events. The set-faster event is logged at most once per user
 * profile, gated by a UserProfile flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColliderStats : MonoBehaviour
{
	private const string APP_ID = "";
    //flurry event keys (logged as you wish till end of project)
    private const string m_SetFasterTappedKey = "FASTER_TAPPED";
    private const string m_SaveMeKey = "SAVE_ME";
    private const string m_SpecialOfferKey = "SPECIAL_OFFER";
    //save me literals
    private const string m_inappLit = "inapp";
    private const string m_adLit = "ad";
    private const string m_realLit = "real";
    private const string m_timeoutLit = "timed_out";
    private const string m_dismissedLit = "dismissed";
    private const string m_usedLit = "used";
    private const string m_cancelledLit = "cancelled";
    private const string m_failedLit = "failed";
    private const string m_boughtLit = "bought";
    //save me dictionary literals
    private const string m_levelLit = "level";
    private const string m_currencyLit = "currency";
    private const string m_actionLit = "action";
    //special offer literals
    private const string m_offerTypeLit = "type";
    //special offer types
    private const string m_specAdLit = "ad_offer";
    private const string m_specCoinLit = "coins_offer";
    private const string m_specShipLit = "remove_ships";

	/// <summary>
	/// Configures the Flurry session and then wires the recorders to GUIController's events, so any
	/// of those events raised before this Awake runs are not logged.
	/// </summary>
	void Awake() 
	{	
		Flurry.SetAppVersion("2.1.4");
		Flurry.SetCrashReporting(true);
        Flurry.SetSessionTimeout(120);
		Flurry.StartSession(APP_ID);

        //save me events
        GUIController.OnSaveMeTimedOut += RecordSaveMeTimedOut;
        GUIController.OnSaveMeDismissed += RecordSaveMeDismissed;
        GUIController.OnSaveMeUsed += RecordSaveMeUsed;
        GUIController.OnSaveMeWithAdUsed += RecordSaveMeWithAdUsed;
        GUIController.OnSaveMeCoinPackCanceled += RecordSaveMeCoinPackCanceled;
        GUIController.OnSaveMeCoinPackPurchaseFailed += RecordSaveMeCoinPackPurchaseFailed;
        GUIController.OnSaveMeCoinPackPurchasedSuccess += RecordSaveMeCoinPackBought;
        //set faster tapped
        GUIController.OnSetFasterTapped += RecordSetFasterTapped;
        //special ofers
        GUIController.OnSpecialOfferDismissed += RecordSpecialOfferDismissed;
	}

    #region SET FASTER TAPPED STATS
    /// <summary>
    /// Checks and then sets the UserProfile flag, so only the first tap is logged and later taps
    /// find the flag already set and log nothing.
    /// </summary>
    private static void RecordSetFasterTapped()
    {
        if (!UserProfile.GetFasterTapped())
        {
            UserProfile.SetFasterTapped();
            Flurry.LogEvent(m_SetFasterTappedKey);
        }
    }
    #endregion

    #region SAVE ME STATS
    private static void RecordSaveMeTimedOut(int saveMeLevel, SaveMeType type)
    {
        // EInApp maps to "inapp", and every other SaveMeType maps to "ad".
        string currency = type == SaveMeType.EInApp ? m_inappLit : m_adLit;
        RecordGenericSaveMeEvent(saveMeLevel, currency, m_timeoutLit);
    }

    private static void RecordSaveMeDismissed(int saveMeLevel, SaveMeType type)
    {
        string currency = type == SaveMeType.EInApp ? m_inappLit : m_adLit;
        RecordGenericSaveMeEvent(saveMeLevel, currency, m_dismissedLit);
    }

    private static void RecordSaveMeUsed(int saveMeLevel)
    {
        RecordGenericSaveMeEvent(saveMeLevel, m_inappLit, m_usedLit);
    }

    private static void RecordSaveMeWithAdUsed(int saveMeLevel)
    {
        RecordGenericSaveMeEvent(saveMeLevel, m_adLit, m_usedLit);
    }

    /// <summary>
    /// Coin-pack outcomes are paid with real money, so these three recorders tag the currency as
    /// "real" rather than "inapp" or "ad".
    /// </summary>
    private static void RecordSaveMeCoinPackCanceled(int saveMeLevel)
    {
        RecordGenericSaveMeEvent(saveMeLevel, m_realLit, m_cancelledLit);
    }

    private static void RecordSaveMeCoinPackPurchaseFailed(int saveMeLevel)
    {
        RecordGenericSaveMeEvent(saveMeLevel, m_realLit, m_failedLit);
    }

    private static void RecordSaveMeCoinPackBought(int saveMeLevel)
    {
        RecordGenericSaveMeEvent(saveMeLevel, m_realLit, m_boughtLit);
    }

    /// <summary>
    /// All save-me outcomes share the SAVE_ME key and differ only in their parameters. For example,
    /// a coin pack bought at level 3 logs {level: "3", currency: "real", action: "bought"}.
    /// </summary>
    private static void RecordGenericSaveMeEvent(int saveMeLevel, string currency, string action)
    {
        var parameters = new Dictionary<string, string>()
        {
            {m_levelLit, saveMeLevel.ToString()},
            {m_currencyLit, currency},
            {m_actionLit, action}
        };
        Flurry.LogEventWithParams(m_SaveMeKey, parameters);
    }
    #endregion

    #region SPECIAL OFFERS STATS
    private static void RecordSpecialOfferDismissed(SpecialOfferType offerType)
    {
        string offer = OfferType2String(offerType);
        RecordGenericSpecialOfferEvent(offer, m_dismissedLit);
    }

    /// <summary>
    /// The ad offer has only one type, so the type literal is fixed here instead of being mapped
    /// from a SpecialOfferType.
    /// </summary>
    public static void RecordSpecialAdOfferUsed()
    {
        RecordGenericSpecialOfferEvent(m_specAdLit, m_usedLit);
    }

    public static void RecordSpecialOfferPurchaseFailed(SpecialOfferType offerType)
    {
        string offer = OfferType2String(offerType);
        RecordGenericSpecialOfferEvent(offer, m_failedLit);
    }

    public static void RecordSpecialOfferPurchaseSucceeded(SpecialOfferType offerType)
    {
        string offer = OfferType2String(offerType);
        RecordGenericSpecialOfferEvent(offer, m_boughtLit);
    }

    /// <summary>
    /// EAdOffer gives "ad_offer" and ECoinsPromo gives "coins_offer". Any other value, including
    /// one added to the enum later, falls through to "remove_ships".
    /// </summary>
    private static string OfferType2String(SpecialOfferType offerType)
    {
        string offer;
        if (offerType == SpecialOfferType.EAdOffer)
        {
            offer = m_specAdLit;
        }
        else if (offerType == SpecialOfferType.ECoinsPromo)
        {
            offer = m_specCoinLit;
        }
        else
        {
            offer = m_specShipLit;
        }
        return offer;
    }

    /// <summary>
    /// Reuses the save-me action literals ("dismissed", "used", "failed", "bought"), so both event
    /// kinds report matching action values.
    /// </summary>
    private static void RecordGenericSpecialOfferEvent(string offerType, string action)
    {
        var parameters = new Dictionary<string, string>()
        {
            {m_offerTypeLit, offerType},
            {m_actionLit, action}
        };
        Flurry.LogEventWithParams(m_SpecialOfferKey, parameters);
    }
    #endregion
}
