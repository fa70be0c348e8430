/*
 * Saved placemat record for one NPC: its ids, tile position, coin bag, location and purchase flag.
 * It is a serializable struct, so SetTilePosition returns a changed copy. Equality skips some
 * fields, and hashing uses uniqueNpcId alone.
 */
using System;
using System.Text;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [Serializable]
    public struct NpcPlacematData : IEquatable<NpcPlacematData>
    {
        public string uniqueNpcId;
        public string npcId;

        [Obsolete("This is only needed when updating from a 1.10 or earlier build. TilePosition now saves positions between sessions instead. Placemat local position session data is now stored at PlacematViewModel.")]
        public Vector2 matPosition;

        public int2 tilePosition;

        public int CoinsInBag;
        public bool HasCoinBag;

        public string location;

        public bool wasPurchased;

        public NpcPlacematData(string uniqueNpcId, string npcId, string location, int2 tilePosition, bool wasPurchased)
            : this(npcId)
        {
            this.uniqueNpcId = uniqueNpcId;
            this.npcId = npcId;
            this.tilePosition = tilePosition;
            this.location = location;
            this.wasPurchased = wasPurchased;
        }

        private NpcPlacematData(string npcId)
        {
            // Replacing this with a default value zeroes every field first, so the coin fields and
            // matPosition start at zero; the public constructor then overwrites location.
            this = new NpcPlacematData();
            this.npcId = npcId;
            this.location = "villageLocation";
        }
        
        public bool Equals(NpcPlacematData other)
        {
            // Records that differ only in wasPurchased or matPosition compare equal.
            return tilePosition == other.tilePosition
                && uniqueNpcId == other.uniqueNpcId
                && npcId == other.npcId
                && CoinsInBag == other.CoinsInBag
                && HasCoinBag == other.HasCoinBag
                && location == other.location;
        }
        
        public override int GetHashCode()
        {
            // Equal records share uniqueNpcId, so they hash alike; uniqueNpcId must not be null
            // here.
            return uniqueNpcId.GetHashCode();
        }
        
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("NpcID:").Append(npcId);
            result.Append(", Unique ID:").Append(uniqueNpcId);
            result.Append(", Location:").Append(location);
            return result.ToString();
        }

        public NpcPlacematData SetTilePosition(int2 tilePosition)
        {
            // Only a copy changes, so the caller must keep the returned value.
            var result = this;
            result.tilePosition = tilePosition;
            return result;
        }
    }
}
