/*
 * Holds a RewardData given at construction and exposes it read-only to the multi-purchase success
 * popup view.
 */
namespace QuameVio.Lannodex
{
    public interface IMultiPurchaseSuccessPopupViewModel : Windowing.IViewModel
    {
        RewardData RewardData { get; }
    }

    public class MultiPurchaseSuccessPopupViewModel : Windowing.BaseViewModel, IMultiPurchaseSuccessPopupViewModel
    {
        private RewardData m_rewardData;

        public MultiPurchaseSuccessPopupViewModel(RewardData _rewardData)
        {
            m_rewardData = _rewardData;
        }

        public RewardData RewardData
        {
            get { return m_rewardData; }
        }
    }
}
