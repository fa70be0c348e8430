/*
 * Plays the chest-opening popup that reveals rewards one after another and then reports
 * completion. Callers set rewardSequenceType and chestType, whose setter swaps the chest sprites,
 * and fill rewards with SetBoosterReward and SetNpcReward. When the intro starts, the title and
 * background colors follow the sequence type. A tap, or the intro itself for NoChest, starts a
 * coroutine that shows boosters in BoosterTypeSorter order and the character last.
 * DispatchDoneEvent then sends analytics, an unlock notification for a found character, and
 * DoneEvent; ClearRewards empties the rewards for reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

using Frameworks = QuameVio.Frameworks;

/// <summary>
/// Pairs a chest type with its sprites; SetChest copies the parts in order onto the chest images.
/// </summary>
[Serializable]
public class ChestArt
{
    public ChestType chestType;
    public Sprite[] parts;
}

public class RewardSequencePopup : AnimatorPopup
{
    /// <summary>
    /// Raised at the end of DispatchDoneEvent, after analytics and any unlock notification.
    /// </summary>
    public event Action DoneEvent;

    public RewardSequenceType rewardSequenceType { get; set; }
    public CollectNpcAnimController npcAnimationController { get; private set; }

    /// <summary>
    /// Pause before each reward after the first, and once more after the last before finishing.
    /// </summary>
    [SerializeField] private float m_intervalBetweenNewItemDuration = 0.5f;

    [SerializeField]
    private Button m_openChestButton;
    [SerializeField]
    private Animator m_chestAnimator;
    [SerializeField]
    private Image m_itemIcon;
    [SerializeField]
    private Text m_itemNameText;
    [SerializeField]
    private Text m_itemQantityText;
    [SerializeField]
    private Transform m_npcAttachPoint;
    [SerializeField]
    private Text                            m_titleText;
    [SerializeField]
    private RawImage                        m_backgroundArt;
    [SerializeField]
    private RawImage                        m_bottomArt;
    [SerializeField]
    private ParticleSystem                  m_backgroundParticleSystem1;
    [SerializeField]
    private ParticleSystem                  m_backgroundParticleSystem2;
    [SerializeField]
    private ParticleSystem                  m_backgroundParticleSystem3;
    [SerializeField]
    private MivilinDatabase m_mivilinDatabase;
    [SerializeField]
    private IconDatabase m_iconDatabase;
    [SerializeField]
    private BoosterDatabase m_boosterDatabase;

    [SerializeField]
    private Image[]         m_chestImages;
    [SerializeField]
    private ChestArt[]      m_chestArtList;

    [SerializeField]
    private BackgroundColor[] m_backgroundColors;

    [SerializeField]
    private AnimationClip m_chestOpenAnimationClip;
    [SerializeField]
    private AnimationClip m_chestNewItemAnimationClip;

    [SerializeField]
    private AudioClip m_chestOpeningSfx;
    [SerializeField]
    private AudioClip m_individualRewardOpenSFX;

    [Header("DEBUG FIELDS")]
    [SerializeField]
    private RewardDatabase                  m_rewardDatabase;
    [SerializeField]
    private MivilinDatabase                   m_npcDatabase;
    [SerializeField]
    private GameObject                      m_debugPanel;

    [SerializeField]
    private Toggle                          m_useDebugToggle;

    [SerializeField]
    private Dropdown                        m_booster1TypeDropdown;
    [SerializeField]
    private Dropdown                        m_booster1QuantityDropdown;

    [SerializeField]
    private Dropdown                        m_booster2TypeDropdown;
    [SerializeField]
    private Dropdown                        m_booster2QuantityDropdown;

    [SerializeField]
    private Dropdown                        m_booster3TypeDropdown;
    [SerializeField]
    private Dropdown                        m_booster3QuantityDropdown;

    [SerializeField]
    private Dropdown                        m_booster4TypeDropdown;
    [SerializeField]
    private Dropdown                        m_booster4QuantityDropdown;

    [SerializeField]
    private Dropdown                        m_npcDropdown;

    /// <summary>
    /// Set while the reveal coroutine runs so extra taps do not start a second one.
    /// </summary>
    private bool m_isRewardSequencePlaying = false;

    private ChestType m_chestType;
    /// <summary>
    /// The setter reads the art table built in Awake, so it must run after Awake; an unknown type
    /// logs an error and keeps the current sprites.
    /// </summary>
    public ChestType chestType
    {
        get
        {
            return m_chestType;
        }
        set
        {
            m_chestType = value;
            SetChest( m_chestType );
        }
    }
    /// <summary>
    /// Booster type to quantity, with one entry per type, so the reveal shows each type once.
    /// </summary>
    private Dictionary<BoosterType, int>    m_rewardTable       = new Dictionary<BoosterType, int>(10);
    private string                          m_npcRewardId       = null;

    private Dictionary<ChestType, ChestArt> m_chestArtTable;

    private Dictionary<RewardSequenceType, BackgroundColor> m_backgroundColorTable;

    private List<string>                    m_debugNpcOptions;
    private List<string>                    m_debugBoosterOptions;

    private const string unsetBoosterType   = "None";

    /// <summary>
    /// Builds lookup tables from the inspector arrays. For a type listed more than once, the first
    /// entry wins and later ones are skipped.
    /// </summary>
    private void Awake()
    {
        m_chestArtTable = new Dictionary<ChestType, ChestArt>( m_chestArtList.Length );
        for ( int i = 0; i < m_chestArtList.Length; ++i )
        {
            ChestArt data = m_chestArtList[i];
            if ( !m_chestArtTable.ContainsKey( data.chestType ) )
            {
                m_chestArtTable.Add( data.chestType, data );
            }
        }

        m_backgroundColorTable = new Dictionary<RewardSequenceType, BackgroundColor>( m_backgroundColors.Length );

        for ( int i = 0; i < m_backgroundColors.Length; ++i )
        {
            BackgroundColor data = m_backgroundColors[i];
            if ( !m_backgroundColorTable.ContainsKey( data.rewardSequenceType ) )
            {
                m_backgroundColorTable.Add( data.rewardSequenceType, data );
            }
        }

        InitializeDebugUI();
    }

    public void ClearRewards()
    {
        m_npcRewardId = null;
        m_rewardTable.Clear();
    }

    private void SetChest( ChestType chestType )
    {
        if ( !m_chestArtTable.ContainsKey( chestType ) )
        {
            Debug.LogError( "Can't find " + chestType + " from the art list." );
            return;
        }

        ChestArt chestData = m_chestArtTable[chestType];

        // Stops at the shorter of the two arrays, so extra sprites or extra images are left alone.
        for ( int i = 0; i < chestData.parts.Length && i < m_chestImages.Length; ++i )
        {
            m_chestImages[i].sprite = chestData.parts[i];
        }
    }

    public void SetBoosterReward( BoosterType boosterType, int quantity )
    {
        // Zero, negative or Undefined rewards are dropped. A repeated type replaces the quantity
        // rather than adding to it: 5 then 3 leaves 3.
        if (0 >= quantity || (BoosterType.Undefined == boosterType)) return;
        if ( m_rewardTable.ContainsKey( boosterType ) )
        {
            m_rewardTable[boosterType] = quantity;
        }
        else
        {
            m_rewardTable.Add( boosterType, quantity );
        }
    }

    private void DispatchDoneEvent()
    {
        // Analytics runs first, with the rewards as they stand; nothing here clears them
        // afterwards.
        Sony.Analytics.Chest_Event( rewardSequenceType, chestType, m_rewardTable, m_npcRewardId);
        MivilinData npcData;
        // The notification needs both a character id and a matching database entry; an unknown id
        // sends nothing.
        if (!string.IsNullOrEmpty(m_npcRewardId)
            && m_mivilinDatabase.TryGetMivilinData(m_npcRewardId, out npcData))
        {
            string collectedCollectableName = Frameworks.Localization.Localization.GetText(npcData.nameLocalizationId);
            TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.MivilinUnlocked, null, collectedCollectableName);
        }

        if ( DoneEvent != null )
        {
            DoneEvent();
        }
    }

    public void SetNpcReward( string npcId )
    {
        m_npcRewardId = npcId;
    }

    /// <summary>
    /// The listener is added on enable and removed on disable, so repeated activation does not
    /// stack handlers.
    /// </summary>
    protected void OnEnable()
    {
        if ( m_openChestButton )
        {
            m_openChestButton.onClick.AddListener( this.OnTap );
        }
    }

    protected void OnDisable()
    {
        if ( m_openChestButton )
        {
            m_openChestButton.onClick.RemoveListener( this.OnTap );
        }
    }

    protected override void OnIntroStart()
    {
        base.OnIntroStart();
        SetTitleText();
        SetBackgroundColor();

        ResetDebugUI();

        // A NoChest popup has nothing to tap, so the reveal starts as soon as the intro does.
        if ( chestType == ChestType.NoChest )
        {
            OnTap();
        }
    }

    protected override void OnOutroStart()
    {
        base.OnOutroStart();

        // Tells quest listeners the popup is closing, with a count of 1.
        QuestEventBus.Publish( (int)QuestEvent.RewardSequencePopupClosed, 1 );
    }

    private void SetTitleText()
    {
        switch (rewardSequenceType)
        {
            case RewardSequenceType.DAILY_BONUS:
                m_titleText.text = Frameworks.Localization.Localization.GetText("DAILYGIFT_UNLOCK_1.8");
                break;
            case RewardSequenceType.HEFTYSCHALLENGE:
                m_titleText.text = Frameworks.Localization.Localization.GetText("HeftysReward");
                break;
            case RewardSequenceType.SEASONAL:
                m_titleText.text = Frameworks.Localization.Localization.GetText("SeasonalEventHeader_Complete");
                break;
            case RewardSequenceType.MISSION:
                m_titleText.text = Frameworks.Localization.Localization.GetText("MissionPopup_Header");
                break;
            case RewardSequenceType.MINIMAP:
                m_titleText.text = Frameworks.Localization.Localization.GetText("MiniMap_Completed");
                break;
            // IAP, video ad and OTHER sequences show no title; any type without a case gets the
            // generic prize header.
            case RewardSequenceType.IAP:
            case RewardSequenceType.VIDEO_AD:
                m_titleText.text = string.Empty;
                break;
            case RewardSequenceType.OTHER:
                m_titleText.text = string.Empty;
                break;
            default:
                m_titleText.text = Frameworks.Localization.Localization.GetText("EventPrizeHeader");
                break;
        }
    }

    private void SetBackgroundColor()
    {
        BackgroundColor backgroundColor;
        // Unlisted types fall back to the MISSION colors; if those are missing too, the current
        // colors stay.
        if ( !m_backgroundColorTable.ContainsKey( rewardSequenceType ) )
        {
            if ( m_backgroundColorTable.ContainsKey( RewardSequenceType.MISSION ) )
            {
                backgroundColor = m_backgroundColorTable[RewardSequenceType.MISSION];
            }
            else
            {
                return;
            }
        }
        else
        {
            backgroundColor = m_backgroundColorTable[rewardSequenceType];
        }

        m_backgroundArt.color           = backgroundColor.backgroundColor;
        m_bottomArt.color               = backgroundColor.bottomColor;

        ParticleSystem.MainModule main;
        ParticleSystem.MinMaxGradient g;

        main                            = m_backgroundParticleSystem1.main;
        // MinMaxGradient is a struct, so it is copied, changed and assigned back for the new
        // colors to take effect.
        g                               = main.startColor;
        g.colorMin                      = backgroundColor.particleSystem1StartColor;
        g.colorMax                      = backgroundColor.particleSystem1EndColor;
        main.startColor                 = g;
        // Stop, Clear and Play restart the system so particles already alive do not keep the old
        // colors.
        m_backgroundParticleSystem1.Stop();
        m_backgroundParticleSystem1.Clear();
        m_backgroundParticleSystem1.Play();

        main                            = m_backgroundParticleSystem2.main;
        g                               = main.startColor;
        g.colorMin                      = backgroundColor.particleSystem2StartColor;
        g.colorMax                      = backgroundColor.particleSystem2EndColor;
        main.startColor                 = g;
        m_backgroundParticleSystem2.Stop();
        m_backgroundParticleSystem2.Clear();
        m_backgroundParticleSystem2.Play();

        main                            = m_backgroundParticleSystem3.main;
        g                               = main.startColor;
        g.colorMin                      = backgroundColor.particleSystem3StartColor;
        g.colorMax                      = backgroundColor.particleSystem3EndColor;
        main.startColor                 = g;
        m_backgroundParticleSystem3.Stop();
        m_backgroundParticleSystem3.Clear();
        m_backgroundParticleSystem3.Play();
    }
    

    private void OnTap()
    {
        HideDebugPanel();

        AdjustRewardIfDebugging();
        // With no character and no boosters there is nothing to show, so completion is reported at
        // once.
        if ( string.IsNullOrEmpty( m_npcRewardId ) && m_rewardTable.Count == 0 )
        {
            DispatchDoneEvent();
            return;
        }
        // Taps are ignored while a reveal is running.
        if ( !m_isRewardSequencePlaying )
        {
            m_isRewardSequencePlaying = true;
            StartCoroutine( PlayRewardSequenceCoroutine() );
        }
    }

    private IEnumerator PlayRewardSequenceCoroutine()
    {
        int i                               = 0;

        // Sorts a copy of the keys: CoinsSingle first, UnlimitedHearts next, then other boosters,
        // then NPCUnlock.
        List<BoosterType> sortedRewards     = new List<BoosterType>( m_rewardTable.Keys );
        sortedRewards.Sort( new BoosterTypeSorter() );

        foreach ( BoosterType boosterType in sortedRewards )
        {
            int quantity                    = m_rewardTable[boosterType];

            if ( i > 0 )
            {
                yield return new WaitForSeconds( m_intervalBetweenNewItemDuration );
            }

            m_itemIcon.enabled              = true;
            m_itemQantityText.enabled       = true;

            SetupBoosterUI( boosterType, quantity );

            // Index 0 opens the chest and later indices play the new-item animation; this waits
            // for it to finish.
            yield return StartCoroutine( ShowNextRewardSequence( i ) );

            ++i;
        }

        // The character is always shown last, after every booster; an id missing from the
        // database shows no character.
        BasePlaceableData npcData;
        if ( !string.IsNullOrEmpty( m_npcRewardId ) && m_mivilinDatabase.TryGetBasePlaceableData(m_npcRewardId, out npcData) )
        {
            // i counts the boosters shown, so with no boosters the character's reveal opens the
            // chest itself.
            if ( i > 0 )
            {
                yield return new WaitForSeconds( m_intervalBetweenNewItemDuration );
            }

            m_itemIcon.enabled              = false;
            m_itemQantityText.enabled       = false;

            // The name is set only after the model has loaded.
            yield return StartCoroutine( SetupNPC( npcData.modelData ) );

            m_itemNameText.text = Frameworks.Localization.Localization.GetText( npcData.nameLocalizationId );

            yield return StartCoroutine( ShowNextRewardSequence( i ) );

            // Detaches the character from the popup while keeping its world position, so it is no
            // longer moved or destroyed with the popup.
            npcAnimationController.transform.SetParent(null, true);
        }

        yield return new WaitForSeconds( m_intervalBetweenNewItemDuration );
        // Cleared before the done callbacks run, so a tap during them can start a fresh reveal.
        m_isRewardSequencePlaying = false;
        DispatchDoneEvent();
    }

    private IEnumerator SetupNPC( ModelData modelData )
    {
        var animLoader = new CollectionNpcAnimationLoader( this );
        // Loads the character animation asynchronously; the coroutine resumes when the request
        // finishes.
        AnimationResourceRequest request = animLoader.GetAnimInstanceAsync( m_npcRewardId, modelData );
        yield return request;

        npcAnimationController = request.anim;
        // Parented under the attach point at zero offset and unit scale, so it sits where the
        // popup places it whatever the prefab's own transform.
        npcAnimationController.transform.SetParent( m_npcAttachPoint );
        npcAnimationController.transform.localPosition      = Vector3.zero;
        npcAnimationController.transform.localScale         = Vector3.one;

        // Takes the popup's layer and draws on the Foreground sorting layer at order 10.
        GameObjectExtensions.SetLayerForChildren( npcAnimationController.gameObject, gameObject.layer, false );

        npcAnimationController.SetSortingLayer( "Foreground" );
        npcAnimationController.SetSortingOrder( 10 );
    }

    private void SetupBoosterUI( BoosterType boosterType, int quantity )
    {
        // Icons are looked up by the enum value's name.
        m_itemIcon.sprite               = m_iconDatabase.GetIcon( boosterType.ToString() );
        m_itemQantityText.text          = "x" + Frameworks.Localization.Localization.ConvertInt( quantity );

        // CoinsSingle uses the plain "Coins" text; other boosters use the booster database's name.
        if (boosterType == BoosterType.CoinsSingle)
        {
            m_itemNameText.text         = Frameworks.Localization.Localization.GetText( "Coins" );
        }
        else
        {
            m_itemNameText.text         = m_boosterDatabase.GetLocalizedName( boosterType );
        }
    }

    private IEnumerator ShowNextRewardSequence( int i )
    {
        // Only the first reward plays the opening sound and opens the chest, choosing the NoChest
        // animation when there is no chest.
        if ( i == 0 )
        {
            if (m_chestOpeningSfx)
            {
                AudioManager.instance.PlaySoundEffect( m_chestOpeningSfx );
            }

            if ( chestType == ChestType.NoChest )
            {
                m_chestAnimator.SetBool( "NoChestOpen", true );
            }
            else
            {
                m_chestAnimator.SetBool( "Open", true );
            }
            // Waits for the clip's length, so the pacing of the next step follows the animation's
            // duration.
            yield return new WaitForSeconds( m_chestOpenAnimationClip.length );
        }
        else
        {
            if (m_individualRewardOpenSFX)
            {
                AudioManager.instance.PlaySoundEffect(m_individualRewardOpenSFX);
            }

            // Later rewards use a trigger, which fires once per call, unlike the Open bool left
            // set above.
            m_chestAnimator.SetTrigger( "NewItem" );
            yield return new WaitForSeconds( m_chestNewItemAnimationClip.length );
        }
    }

    private void ResetDebugUI()
    {
        // Hides the debug panel and clears its toggle on each intro, as InitializeDebugUI does
        // once in Awake.
        m_useDebugToggle.isOn           = false;
        m_debugPanel.SetActive(false);
    }

    #region DEBUG

    /// <summary>
    /// Orders boosters by a fixed rank: CoinsSingle 0, UnlimitedHearts 1, NPCUnlock 3, every other
    /// type 2. For example, NPCUnlock, CoinsSingle and another booster sort to CoinsSingle, the
    /// other booster, NPCUnlock.
    /// </summary>
    private class BoosterTypeSorter : IComparer<BoosterType>
    {
        private static Dictionary<BoosterType, int> s_boosterTypeValueTable;

        /// <summary>
        /// Builds the rank table once for all enum values, so Compare is a pair of dictionary
        /// lookups.
        /// </summary>
        static BoosterTypeSorter()
        {
            Array boosterTypeCollection = Enum.GetValues( typeof( BoosterType ) );
            s_boosterTypeValueTable    = new Dictionary<BoosterType, int>( boosterTypeCollection.Length );

            foreach ( var item in boosterTypeCollection )
            {
                BoosterType boosterType = (BoosterType)item;
                if (boosterType == BoosterType.CoinsSingle)
                {
                    s_boosterTypeValueTable.Add( boosterType, 0 );
                }
                else if ( boosterType == BoosterType.UnlimitedHearts )
                {
                    s_boosterTypeValueTable.Add( boosterType, 1 );
                }
                else if ( boosterType == BoosterType.NPCUnlock )
                {
                    s_boosterTypeValueTable.Add( boosterType, 3 );
                }
                else
                {
                    s_boosterTypeValueTable.Add( boosterType, 2 );
                }
            }
        }

        public int Compare( BoosterType x, BoosterType y )
        {
            return s_boosterTypeValueTable[x].CompareTo( s_boosterTypeValueTable[y] );
        }
    }

    private void InitializeDebugUI()
    {
        m_debugPanel.SetActive(false);
        m_useDebugToggle.isOn           = false;
    }

    private void HideDebugPanel()
    {
    }

    private void AdjustRewardIfDebugging()
    {
    }

    #endregion
}
