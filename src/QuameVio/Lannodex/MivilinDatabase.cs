/*
 * A ScriptableObject asset, loaded lazily from Resources by its type name and cached in a static,
 * holding the character and decoration lists plus shared animation data. Lookups scan the lists
 * linearly by id, and the TryGet methods return the first match. TryGetBasePlaceableData tries
 * characters before decorations. GetNpcType and the buyable filter look only at the decoration
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The characters and decorations of the collection, loaded from Resources.
    /// </summary>
    public class MivilinDatabase : ScriptableObject
    {
        private static MivilinDatabase s_instance;

        public List<MivilinData> mivilinDataCollection = new List<MivilinData>();
        public List<DecorationData> decorationDataCollection = new List<DecorationData>();

        public NpcGraphicData DefaultMaleMivilinAnimationData;
        public NpcGraphicData DefaultFemaleMivilinAnimationData;
        public NpcGraphicData SharedDecorationData;

        public static MivilinDatabase Instance
        {
            get
            {
                if (s_instance == null)
                {
                    // If no asset named MivilinDatabase is in Resources, this stays null and the
                    // next access tries to load again.
                    s_instance = Resources.Load<MivilinDatabase>(nameof(MivilinDatabase));
                }
                return s_instance;
            }
        }

        public bool HasDecorationData(string itemId)
        {
            return decorationDataCollection.Exists(d => d.id == itemId);
        }

        public NpcType GetNpcType(string npcId)
        {
            // Any id not found among the decorations, an unknown id included, is reported as
            // MIVILIN.
            return HasDecorationData(npcId) ? NpcType.DECORATION : NpcType.MIVILIN;
        }

        public List<MivilinData> GetAllLannodex()
        {
            // Returns the stored list itself, so a caller that edits it edits the database.
            return mivilinDataCollection;
        }

        public List<DecorationData> GetAllDecorations()
        {
            return decorationDataCollection;
        }

        /// <summary>The decorations that the shops of these locations sell.</summary>
        public List<string> GetBuyableDecorationIds(List<string> locationIds)
        {
            // A decoration qualifies when it is buyable and its npcUnlockLocation is one of the
            // given ids, and the result keeps list order. locationIds must not be null once any
            // buyable decoration is reached.
            return decorationDataCollection.FindAll(d => d.isBuyable && locationIds.Contains(d.npcUnlockLocation)).ConvertAll(d => d.id);
        }

        public bool TryGetMivilinData(string id, out MivilinData data)
        {
            // If ids repeat, the first match wins; data is null when nothing matches.
            data = mivilinDataCollection.Find(m => m.id == id);
            return data != null;
        }

        public bool TryGetDecorationData(string id, out DecorationData data)
        {
            data = decorationDataCollection.Find(d => d.id == id);
            return data != null;
        }

        public bool TryGetBasePlaceableData(string id, out BasePlaceableData data)
        {
            MivilinData mivilin;
            DecorationData decoration;
            // Characters are checked first, so an id in both lists resolves to the character. The
            // cast gives both branches of the conditional one type.
            data = TryGetMivilinData(id, out mivilin) ? mivilin : TryGetDecorationData(id, out decoration) ? (BasePlaceableData)decoration : null;
            return data != null;
        }
    }
}
