using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
    public interface ILocationItemViewModel : IViewModel
    {
        string LocationNameLocalizationId { get; }
        bool LocationIsLocked { get; }
        bool IsCurrentLocation { get; }
        string ThumbnailFilename { get; }
        bool IsLocationSeen { get; }
        /// <summary>
        /// The only member the view can set.
        /// </summary>
        bool IsLocationSeenFirstTime { get; set; }
        int UnlockLevelNumber { get; }
        bool IsComingSoon { get; }

        void GoToLocation();
    }
}
