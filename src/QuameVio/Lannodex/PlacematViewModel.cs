using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The placemat of the collection: the characters and decorations of its location, each
    /// shown with its tile, and the coin bags they hold, which a tap collects.
    /// </summary>
    public class PlacematViewModel : MonoBehaviour
    {
        public static readonly int2 GridSize = new int2(50, 26);

        private IPlacematModel m_model;

        public IPlacematModel Model
        {
            get { return m_model; }
            set
            {
                m_model = value;
                Refresh();
            }
        }

        public int2 GetCenterTile()
        {
            return new int2(GridSize.x / 2, GridSize.y / 2);
        }

        /// <summary>Shows the model's characters of its location again.</summary>
        public void Refresh()
        {
            foreach (Transform child in transform.Cast<Transform>().ToArray())
            {
                Destroy(child.gameObject);
            }
            foreach (NpcPlacematData npc in m_model.Npcs.Where(n => n.location == m_model.LocationId))
            {
                var view = new GameObject(npc.npcId + " tile " + npc.tilePosition.x + "," + npc.tilePosition.y);
                view.transform.SetParent(transform, false);
                if (npc.HasCoinBag)
                {
                    var bag = new GameObject("coinBag " + npc.uniqueNpcId, typeof(Button));
                    bag.transform.SetParent(view.transform, false);
                    string uniqueNpcId = npc.uniqueNpcId;
                    bag.GetComponent<Button>().onClick.AddListener(() => CoinBagController.CollectCoinBag(uniqueNpcId));
                }
            }
        }
    }
}
