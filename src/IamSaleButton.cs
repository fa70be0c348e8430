/*
 * Decides whether to show a sale button and keeps it up to date. Initialize runs Setup at once, or
 * after GameConstants finish loading. Setup hides the button unless all of these hold: there is
 * network and sale info, a level has been completed, a message exists for iamTrigger, server time
 * is inside the sale window, the player is not flagged minor, purchasing is enabled and the stored
 * purchase count is below the cap. The result goes into the static BtnStatus. While the button is
 * shown, Countdown refreshes the timer label every second, and each fulfilled product raises the
 * PlayerPrefs count that hides the button at the cap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using QuameVio.Lannodex;
using QuameVio.BubbleShooter;
using QuameVio.Purchasing;

public class IamSaleButton : MonoBehaviour
{
    public enum Status
    {
        INITING,
        HIDDEN,
        SHOWN
    }

    [SerializeField]
    GameObject m_artObject;
    [SerializeField]
    Text timerLabel;
    [SerializeField]
    Button m_saleButton;

    /// <summary>
    /// Shared by every instance; INITING means Initialize has run but Setup has not decided yet.
    /// </summary>
    public static Status BtnStatus;
    string iamTrigger = "iam.saleButton";

    void Awake()
    {
        if (m_saleButton)
        {
            m_saleButton.onClick.AddListener(ShowIAM);
        }
        // Starts hidden so nothing shows before Setup has passed every check.
        m_artObject.SetActive(false);
    }

    public void Initialize()
    {
        BtnStatus = Status.INITING;
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            //No network
            BtnStatus = Status.HIDDEN;
            return;
        }

        if (GameConstants.ConstantsLoaded)
        {
            Setup();
        }
        else
        {
            // Status stays INITING until the event fires; Setup removes itself first so it runs
            // only once.
            GameConstants.ConstantsLoadedEvent += Setup;
        }
    }

    private void Setup()
    {
        GameConstants.ConstantsLoadedEvent -= Setup;
        if (GameConstants.iamSaleInfo == null)
        {
            LogIt.Warn(this, "null iamSaleInfo");
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
            return;
        }

        var saveService = FindObjectOfType<LannodexSaveService>();
        if (saveService.playerData.highestLevelCompletedIndex < 0)
        {
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
            return;
        }

        string curSaleId = "SALE_" + GameConstants.iamSaleInfo.startDate;
        int purchasedAmount = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
        // A start date other than the stored sale id counts as a new sale and resets the stored
        // purchase count to 0.
        if (curSaleId != PlayerPrefs.GetString("Sony_IamSaleID", string.Empty))
        {//new sale
            PlayerPrefs.SetString("Sony_IamSaleID", curSaleId);
            PlayerPrefs.SetInt("Sony_IamSalePurchasedAmount", 0);
        }

        if (SwrveComponent.Instance.SDK.GetBaseMessage(iamTrigger) == null)
        {
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
            return;
        }

        //check the open conditions
        bool exceedMaxPurchaseCount 
            = purchasedAmount >= GameConstants.iamSaleInfo.maxPurchases;
        // The sale counts as closed if server time is unknown, the player is flagged minor, or the
        // server time is before startDate or after endDate.
        bool notInTimePeriods
            = !ServerTime.isServerTimeFetched
            || CoppaCompliance.IsMinor
            || (GameConstants.iamSaleInfo.startDate > ServerTime.GetCurrentServerDateTime())
            || (GameConstants.iamSaleInfo.endDate < ServerTime.GetCurrentServerDateTime());
        bool purchaseUnavailable
            = !PurchaseService.Instance.PurchaseEnabled();

        bool shouldClose = exceedMaxPurchaseCount  || notInTimePeriods || purchaseUnavailable;
        if (shouldClose && m_artObject != null )
        {
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
            return;
        }

        m_artObject.SetActive(true);
        StartCoroutine(Countdown());
        BtnStatus = Status.SHOWN;
    }

    IEnumerator Countdown()
    {
        // Ends when something else deactivates the art object, or below once the time left reaches
        // zero.
        while (m_artObject.activeSelf)
        {
            TimeSpan timeLeft = GameConstants.iamSaleInfo.endDate - DateTimeOffset.Now;
            // Whole days are folded into hours, so 1 day 2 h 5 min 9 s reads 26:05:09.
            timerLabel.text = $"{GetDoubleDigitString(timeLeft.Hours + timeLeft.Days*24)}:{GetDoubleDigitString(timeLeft.Minutes)}:{GetDoubleDigitString(timeLeft.Seconds)}";

            if (timeLeft.TotalSeconds <= 0)
            {
                m_artObject.SetActive(false);
                yield break;
            }
            yield return new WaitForSeconds(1f);
        }
    }

    public void ShowIAM()
    {
        if (LoadingScreen.isLoading)
        {
            return;
        }

        int purchasedAmount = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
        // At the cap the art is hidden instead of requesting the message; BtnStatus is left
        // unchanged.
        if (purchasedAmount < GameConstants.iamSaleInfo.maxPurchases)
        {
            Sony.IAM.Request(iamTrigger, null, null, "saleButton");
        }
        else
        {
            m_artObject.SetActive(false);
        }
    }

    void OnSalePurchased(Product p)
    {
        // While the status is not HIDDEN, every product fulfilled by PurchaseService raises the
        // stored count by one.
        if (BtnStatus == Status.HIDDEN)
        {//not shown then don't do anything
            return;
        }
        int purchasedAmount = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
        purchasedAmount++;
        PlayerPrefs.SetInt("Sony_IamSalePurchasedAmount", purchasedAmount);
        if (purchasedAmount >= GameConstants.iamSaleInfo.maxPurchases)
        {//max purchased, hide for this session
            m_artObject.SetActive(false);
            BtnStatus = Status.HIDDEN;
        }
    }

    private void OnEnable()
    {
        QuameVio.Purchasing.PurchaseService.Instance.ProductFulfilled += OnSalePurchased;
    }
    private void OnDisable()
    {
        QuameVio.Purchasing.PurchaseService.Instance.ProductFulfilled -= OnSalePurchased;
    }

    string GetDoubleDigitString(int input)
    {
        // 7 becomes "07"; 10 and above pass unchanged.
        return input >= 10 ? input.ToString() : "0" + input.ToString();
    }
}
