/*
 * Builds the purchase-success popup's reward display each time a view model is assigned. It first
 * takes the first coin entry out of the reward's booster list and shows its amount in the coin
 * slot, hiding that slot when no coins were found. It then fills one booster slot for each entry
 * that remains. Because the coin entry is removed from the shared list, OnIntroStart reports the
 * booster count without it, as long as ViewModel is set before the intro runs.
 */
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class MultiPurchaseSuccessPopupView : QuameVio.BubbleShooter.ClosePopup, QuameVio.Windowing.IView<IMultiPurchaseSuccessPopupViewModel>
{
    [System.Serializable]
    private struct BoosterUIObject
    {
        public GameObject boosterParentObject;
        public Image boosterImage;
        public Text boosterQty;
    }
    [SerializeField] private QuameVio.Lannodex.IconDatabase m_iconDb;
    [SerializeField] private GameObject m_coinsParentObject;
    [SerializeField] private Text m_coinsText;
    [SerializeField] private BoosterUIObject[] m_boosterObjects;
    [SerializeField] private Animator m_boosterAnimator;

    private IMultiPurchaseSuccessPopupViewModel m_viewModel;

    public IMultiPurchaseSuccessPopupViewModel ViewModel
    {
        private get { return m_viewModel; }
        set
        {
            m_viewModel = value;
            RefreshView();
        }
    }

    protected override void OnIntroStart()
    {
        base.OnIntroStart();

        if (m_boosterAnimator)
        {
            // This reads the list after RefreshView has removed the coin entry, so a reward of two
            // boosters plus coins sets the animator's BoosterNumber to 2.
            m_boosterAnimator.SetInteger("BoosterNumber", ViewModel.RewardData.boosters.Count);
        }
    }

    private void RefreshView()
    {
        int coinsQty = 0;

        //Removing Coins from the list to remove the weird GO on the Popup and add the qty to the coins
        for (int i = 0; i < ViewModel.RewardData.boosters.Count; i++)
        {
            if (ViewModel.RewardData.boosters[i].booster == BoosterType.CoinsSingle)
            {
                coinsQty += ViewModel.RewardData.boosters[i].quantity;
                // This edits the view model's own booster list, not a copy. The break stops after
                // the first coin entry, so the indices in the loop never shift and any later coin
                // entries stay in the list as boosters.
                ViewModel.RewardData.boosters.RemoveAt(i);
                break;
            }
        }

        // The coin slot is hidden both when there is no coin entry and when the coin entry's
        // quantity is zero or negative.
        if (coinsQty <= 0)
        {
           if(m_coinsParentObject)

                m_coinsParentObject.SetActive(false);
        }
        
        else if (m_coinsText)
        {
            m_coinsText.text = coinsQty.ToString();
        }

        // maxCount is read after the coin entry was removed, so booster slot 0 shows the first
        // non-coin reward.
        for (int i = 0, maxCount = ViewModel.RewardData.boosters.Count; i < maxCount; i++)
        {
            // Entries beyond the number of serialized slots are not shown. Slots beyond the entry
            // count are not touched here and keep whatever active state the prefab gave them.
            if (m_boosterObjects.Length > i)
            {
                m_boosterObjects[i].boosterParentObject.SetActive(true);
                m_boosterObjects[i].boosterImage.sprite = m_iconDb.GetIcon(ViewModel.RewardData.boosters[i].booster.ToString());
                m_boosterObjects[i].boosterQty.text = ViewModel.RewardData.boosters[i].quantity.ToString();
            }
        }
    }
}
