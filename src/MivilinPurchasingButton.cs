/*
 * Binds one store button to a SKU and fills its coin count, discount, bundled booster, sale badge
 * and localized price from GameConstants, IAPBundleManager and PurchaseService. Awake caches the
 * Button and shows a loading price, and OnEnable and OnDisable attach and detach the click
 * handler. Callers run UpdateDisplay to refresh the labels, and GameConstants.ConstantsLoadedEvent
 * runs it again if constants were not yet loaded. A click re-checks the shown price against
 * PurchaseService, corrects it if it differs, then raises Clicked with the SKU. Errors are logged
 * rather than thrown, so a bad SKU leaves the button showing blank or partial text.
 */
using System;
using QuameVio.Frameworks.Localization;
using QuameVio.Purchasing;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector-serializable pairing of a store product id with its Unity Purchasing product type.
/// </summary>
[Serializable]
public class SingleIap
{
	public string productId;

	public UnityEngine.Purchasing.ProductType productType;
}

[RequireComponent(typeof(Button))]
public class MivilinPurchasingButton : MonoBehaviour
{
	/// <summary>
	/// Raised with the current Sku when the button is pressed, but only if at least one listener is
	/// attached.
	/// </summary>
	public event Action<string> Clicked;

	/// <summary>
	/// When set, the coin label gets a second line with the localized "Coins" word and an
	/// exclamation mark, e.g. "12,500" becomes "12,500\nCoins!".
	/// </summary>
	[SerializeField]
	bool m_isHeroImage;

	public string Sku
	{
		get { return m_defaultSku; }
		// An empty value is logged but still stored, so UpdateDisplay and clicks later take their
		// own missing-SKU paths.
		set
		{
			if (string.IsNullOrEmpty(value))
			{
				LogIt.Error(this, "Setting Sku to a null or empty value");
			}
			m_defaultSku = value;
		}
	}

	[SerializeField]
	private Text m_coinQuantityText;

	[SerializeField]
	private Text m_localizedPriceText;

	[SerializeField]
	private RawImage m_saleBanner;

	[SerializeField]
	private Transform m_rewardIcon;

	[SerializeField]
	private Text m_localizedDiscountText;

	/// <summary>
	/// Backing field for Sku, settable from the inspector or through the property.
	/// </summary>
	[SerializeField]
	private string m_defaultSku;

	[SerializeField] 
	private IconDatabase m_iconDb;

	[SerializeField] 
	private GameObject m_bundledBoosterObject;

	[SerializeField] 
	private Image m_bundledBoosterImage;

	[SerializeField] 
	private Text m_bundledBoosterQty;

	/// <summary>
	/// Per-button guard so a missing price is logged at most once for this instance.
	/// </summary>
	bool reportedNoPrice;

	/// <summary>
	/// Static, so the disabled-purchase-service error is logged once across all buttons for the
	/// life of the process.
	/// </summary>
	static bool reportedPurchaseServiceDisabled;

	private Button m_button;

	void Start()
	{
	}

	public void UpdateDisplay()
	{
		try
		{
			// Removing first keeps the handler subscribed at most once however often UpdateDisplay
			// runs; it is added again below only while constants are still missing.
			GameConstants.ConstantsLoadedEvent -= UpdateDisplay;
			if (!GameConstants.ConstantsLoaded)
			{ //this can happen when logging in for the first time after an update
				LogIt.Error(this, "Loading coin counts before GameConstants is loaded.");
				// Execution continues after subscribing, so this pass may read unloaded constants,
				// and the event later triggers a second pass.
				GameConstants.ConstantsLoadedEvent += UpdateDisplay;
			}
			if (string.IsNullOrEmpty(Sku))
			{
				LogIt.Error(this, "missing Sku");
				m_coinQuantityText.text = string.Empty;
				m_localizedPriceText.text = string.Empty;
			}
			else
			{
				// The cohort only affects layout when a discount is shown: CONTROL moves the coin
				// text to (-178, 7), and B recentres the reward icon.
				var cohort = GameConstants.GetString("COINSTORE_LAYOUT_COHORT");
				var iapResource = GameConstants.GetInfoForIap(Sku, false);
				var coinsQuantity = iapResource.coinAmount;
				if (coinsQuantity <= 0)
				{
					LogIt.Error(this, $"Got coinsQuantity {coinsQuantity} for Sku {Sku}");
				}
				// "n0" uses the current culture's group separator and no decimals, e.g. 12500
				// becomes "12,500" in an English culture.
				m_coinQuantityText.text = GetFormattedCoinQuantity(coinsQuantity);
				if (m_isHeroImage)
				{
					m_coinQuantityText.text += "\n" + Localization.GetText("Coins") +  "!";
				}
				if (iapResource.discount > 0)
				{
					m_localizedDiscountText.text = $"{iapResource.discount}% {Localization.GetText("Discount")}";
					m_localizedDiscountText.gameObject.SetActive(true);
					if (cohort == "CONTROL") 
					{
						m_coinQuantityText.transform.localPosition = new Vector2(-178f, 7f);
					} 
					if (cohort == "B" && m_rewardIcon)
					{
						m_rewardIcon.localPosition = new Vector2(0.0f, 0.0f);
					}
					
				}

				// A bundle entry, looked up by SKU and the active bundle cohort, turns on the
				// booster icon and quantity; with no entry the booster object is hidden.
				var bundleIapData = IAPBundleManager.GetIapBundleData(Sku);
				if (bundleIapData.HasValue) 
				{
					if (m_bundledBoosterObject)
					{
						m_bundledBoosterObject.SetActive(true);
					}
					if (m_bundledBoosterImage && m_iconDb) 
					{
						var sprite = m_iconDb.GetIcon(bundleIapData.Value.BundleReward.booster);
						if (sprite != null)
						{
							m_bundledBoosterImage.sprite = sprite;
						}
					}
					if (m_bundledBoosterQty)
					{
						// Unlimited hearts are counted in hours, so quantity 3 shows as "3" plus
						// the localized hours abbreviation; other boosters show "X3".
						if (bundleIapData.Value.BundleReward.booster == BoosterType.UnlimitedHearts)
						{
							m_bundledBoosterQty.text = bundleIapData.Value.BundleReward.quantity.ToString() + Localization.GetText("HoursAbbreviation");
						}
						else
						{
							m_bundledBoosterQty.text = "X" + bundleIapData.Value.BundleReward.quantity.ToString();
						}
					}
				}
				else if (m_bundledBoosterObject)
				{
					m_bundledBoosterObject.SetActive(false);
				}
				var saleBanner = iapResource.saleBanner;
				// "NONE" skips the banner; each of four known values maps to a colored badge
				// texture with localized text, and any other value loads nothing and is only
				// logged.
				if (saleBanner != "NONE")
				{
					Texture saleBannerTexture = null;
					switch (saleBanner)
					{
						case "BESTDEAL":
							saleBannerTexture = Resources.Load<Texture>("SaleBadges/red");
							break;
						case "SPECIALOFFER":
							saleBannerTexture = Resources.Load<Texture>("SaleBadges/blue");
							break;
						case "MOSTPOPULAR":
							saleBannerTexture = Resources.Load<Texture>("SaleBadges/purple");
							break;
						case "SALE":
							saleBannerTexture = Resources.Load<Texture>("SaleBadges/green");
							break;
					}

					if (saleBannerTexture == null)
					{
						LogIt.Error(this, "null saleBannerTexture: " + saleBanner);
					}
					else
					{
						m_saleBanner.gameObject.SetActive(true);
						m_saleBanner.texture = saleBannerTexture;
						m_saleBanner.GetComponentInChildren<Text>().text = Localization.GetText("storeBanner_" + saleBanner);
					}
				}
				// With purchasing off, the price label keeps whatever it last showed, which after
				// Awake is the loading text.
				if (!PurchaseService.Instance.PurchaseEnabled())
				{
					if (!reportedPurchaseServiceDisabled)
					{
						LogIt.Error(this, "Purchase Service is not enabled.");
						reportedPurchaseServiceDisabled = true;
					}
				}
				else
				{
					var productPrice = PurchaseService.Instance.GetProductPrice(Sku);

					if (string.IsNullOrEmpty(productPrice))
					{
						if (!reportedNoPrice)
						{
							LogIt.Error(this, "Received null or empty productPrice for " + Sku);
							reportedNoPrice = true;
						}
					}
					else
					{
						// The price string arrives already formatted from PurchaseService and is
						// shown as-is.
						m_localizedPriceText.text = productPrice;
					}
				}
			}
		}
		catch (Exception exception)
		{
			// Any exception ends the refresh at that point, leaving the labels partly updated.
			LogIt.Error(this, $"UpdateDisplay received {exception}: {exception.Message}");
		}
	}

	string GetFormattedCoinQuantity(int coinQuantity)
	{
		return $"{coinQuantity:n0}";
	}

	/// <summary>
	/// Drops the constants-loaded subscription so a destroyed button is not refreshed.
	/// </summary>
	void OnDestroy()
	{
		GameConstants.ConstantsLoadedEvent -= UpdateDisplay;
	}

	/// <summary>
	/// Reads false when no Button was found; setting it without a Button is logged and ignored.
	/// </summary>
	public bool Interactable
	{
		get { return m_button != null && m_button.interactable; }
		set
		{
			if (m_button == null)
			{
				LogIt.Error(this, "Cannot set null m_button.interactable.");
				return;
			}
			m_button.interactable = value;
		}
	}

	private void Awake()
	{
		m_button = GetComponent<Button>();
		if (m_button == null)
		{
			LogIt.Error(this, "null m_button");
		}
		// Shown until UpdateDisplay gets a price from PurchaseService.
		m_localizedPriceText.text = Localization.GetText("Loading_text");
	}

	void OnEnable()
	{
		if (m_button == null)
		{
			LogIt.Error(this, "Cannot bind to null m_button");
			return;
		}
		// Paired with RemoveListener in OnDisable so each enable leaves exactly one listener.
		m_button.onClick.AddListener(HandleButtonClick);
	}

	void HandleButtonClick()
	{
		try
		{
			// The coin count is fetched here only to log a non-positive value; it does not change
			// what follows.
			var coinsQuantity = GameConstants.GetCoinQuantityForIap(Sku);
			if (coinsQuantity <= 0)
			{
				LogIt.Error(this, $"HandleButtonClick got {coinsQuantity} for {Sku}");
			}

			var productPrice = PurchaseService.Instance.GetProductPrice(Sku);

			if (string.IsNullOrEmpty(productPrice))
			{
				LogIt.Error(this, "HandleButtonClick received a null or empty productPrice");
			}
			else if (m_localizedPriceText.text != productPrice)
			{
				LogIt.Error(this, $"Showing wrong price on iap click. Showing: {m_localizedPriceText.text}. Actual: {productPrice}");
				m_localizedPriceText.text = productPrice;
			}

			// With no listener, the click does nothing beyond the checks above.
			if (Clicked == null)
			{
				LogIt.Error(this, "Click has no listeners.");
				return;
			}
			// An empty Sku is only logged, and Clicked still fires with it.
			if (string.IsNullOrEmpty(Sku))
			{
				LogIt.Error(this, "Cannot purchase a null or empty m_iapSku");
			}
			Clicked(Sku);
		}
		catch (Exception exception)
		{
			LogIt.Error(this, $"HandleButtonClick got {exception}: {exception.Message}");
		}
	}

	void OnDisable()
	{
		// Also cancels a pending constants-loaded refresh so a disabled button is not updated by
		// that event.
		GameConstants.ConstantsLoadedEvent -= UpdateDisplay;
		if (m_button != null)
		{
			m_button.onClick.RemoveListener(HandleButtonClick);
		}
	}
}
