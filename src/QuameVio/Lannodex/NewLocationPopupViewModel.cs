/*
 * Turns a collection location record into display data: a localized name and a thumbnail sprite,
 * both resolved once in the constructor.
 */
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex {

    public interface INewLocationPopupViewModel : IViewModel {
        string LocalizedPrettyName { get; }
        Sprite LocationThumbnailSprite { get; }
    }

    public class NewLocationPopupViewModel : BaseViewModel, INewLocationPopupViewModel {
        private string m_localizedPrettyName;

        public NewLocationPopupViewModel(Collection.CollectionLocationData newLocation) {
            LocalizedPrettyName = Frameworks.Localization.Localization.GetText(newLocation.NameLocalizationId);
            // The sprite path is the fixed folder plus the record's file name, for example
            // "CollectionBackgrounds_Thumbs/" + "Beach". Unity's Resources.Load returns null when
            // no sprite exists at that path.
            LocationThumbnailSprite = Resources.Load<Sprite>("CollectionBackgrounds_Thumbs/" + newLocation.ThumbnailFilename);
        }

        public string LocalizedPrettyName {
            get { return m_localizedPrettyName; }
            private set { SetProperty(ref m_localizedPrettyName, value, "LocalizedPrettyName"); }
        }
        /// <summary>
        /// Unlike LocalizedPrettyName, this auto-property does not go through SetProperty and can
        /// be set from outside the class.
        /// </summary>
        public Sprite LocationThumbnailSprite { get; set; }
    }
}
