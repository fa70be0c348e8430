/*
 * Builds one child object per item in the model's current location, keyed by unique ID, and each
 * frame runs the walking AI and then the drag handling. The tile math puts tile (0,0) at the
 * transform's local origin, with square tiles TileSize units wide. Moves go through
 * SetNpcLocationInData, which edits the model's array, saves, and then updates, removes or creates
 * the item's view to match its new location.
 */
using System.Linq;
using QuameVio.Lannodex.Collection;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The placemat of the collection: the characters and decorations of its location on a grid
    /// of tiles, each with its model, the coin bags they hold, which a tap collects, the characters
    /// walking and waving, and an item dragged to another tile.
    /// </summary>
    public class PlacematViewModel : MonoBehaviour
    {
        /// <summary>
        /// 50×26 tiles, which is 2000×1040 local units at 40 units per tile. GridSize returns only
        /// this value.
        /// </summary>
        public static readonly int2 DefaultGridSize = new int2(50, 26);

        /// <summary>The side of a tile, in the placemat's local units.</summary>
        public const float TileSize = 40f;

        [SerializeField] private float m_walkSpeed = 40f;
        /// <summary>
        /// Each new item, and each item the AI makes idle, waits a random time in this range before
        /// walking. At creation that is 3 to 8 seconds by default.
        /// </summary>
        [SerializeField] private float m_minIdleTime = 3f;
        [SerializeField] private float m_maxIdleTime = 8f;

        private readonly OneToOneDictionary<string, IPlacematNpcViewModel> m_npcViewModels = new OneToOneDictionary<string, IPlacematNpcViewModel>();
        private PlacematAiManager m_aiManager;
        private IPlacematModel m_model;
        private PlacematNpcViewModel m_dragged;

        public IPlacematModel Model
        {
            get { return m_model; }
            set
            {
                // Assigning the same model does nothing. A different one rebuilds every view.
                if (m_model != value)
                {
                    m_model = value;
                    Refresh();
                }
            }
        }

        public int2 GridSize
        {
            get { return DefaultGridSize; }
        }

        public Transform NpcParentTransform
        {
            get { return transform; }
        }

        public string LocationId
        {
            get { return m_model.LocationId; }
        }

        public IPlacematNpcViewModel[] NpcViewModels
        {
            get { return m_npcViewModels.Values.ToArray(); }
        }

        /// <summary>The scroll view the placemat pans in.</summary>
        public ScrollRect Scroll { get; set; }

        public int2 GetCenterTile()
        {
            // Integer halves: (50/2, 26/2) = (25, 13).
            return new int2(GridSize.x / 2, GridSize.y / 2);
        }

        public int GetNpcsCountOnGrid()
        {
            // Counted from the model's data, so items skipped by CreateNpc for missing data are
            // still counted.
            return m_model.Npcs.Count(n => n.location == LocationId);
        }

        /// <summary>The bottom-left tile of an item of this size centred on the local position.</summary>
        public int2 GetTilePositionFromLocalPosition(Vector3 localPosition, int2 size)
        {
            // The inverse of GetLocalCenterPositionFromTilePosition: (120, 140) with size (2,1)
            // gives (120/40-1, 140/40-0.5) = (2, 3). Mathf.RoundToInt rounds exact halves to the
            // even number.
            return new int2(Mathf.RoundToInt(localPosition.x / TileSize - size.x / 2f), Mathf.RoundToInt(localPosition.y / TileSize - size.y / 2f));
        }

        public Vector3 GetLocalCenterPositionFromTilePosition(int2 tilePosition, int2 size)
        {
            return new Vector3((tilePosition.x + size.x / 2f) * TileSize, (tilePosition.y + size.y / 2f) * TileSize, 0f);
        }

        public int2 GetTilePosition(Vector3 worldPosition, int2 size)
        {
            return GetTilePositionFromLocalPosition(transform.InverseTransformPoint(worldPosition), size);
        }

        public Vector3 GetWorldCenterPosition(int2 tilePosition, int2 size)
        {
            return transform.TransformPoint(GetLocalCenterPositionFromTilePosition(tilePosition, size));
        }

        /// <summary>Scrolls the placemat so that the point is in view.</summary>
        public void PanTo(Vector3 worldPosition)
        {
            if (Scroll != null)
            {
                Vector3 local = transform.InverseTransformPoint(worldPosition);
                // The point's share of the grid's width and height, clamped to 0..1: local x 1000
                // of 2000 gives 0.5.
                Scroll.normalizedPosition = new Vector2(Mathf.Clamp01(local.x / (GridSize.x * TileSize)), Mathf.Clamp01(local.y / (GridSize.y * TileSize)));
            }
        }

        /// <summary>Shows the model's characters of its location again.</summary>
        public void Refresh()
        {
            // The children are copied to an array before destroying them, so the loop doesn't walk
            // a list it is changing. Destroy takes effect at the end of the frame.
            foreach (Transform child in transform.Cast<Transform>().ToArray())
            {
                Destroy(child.gameObject);
            }
            m_npcViewModels.Clear();
            foreach (NpcPlacematData npc in m_model.Npcs.Where(n => n.location == m_model.LocationId))
            {
                CreateNpc(npc, null);
            }
        }

        /// <summary>Shows a placed item on its tile, with the model given or one loaded for it.</summary>
        public void CreateNpc(NpcPlacematData npc, CollectNpcAnimController anim)
        {
            BasePlaceableData data;
            // An unknown item ID logs an error and gets no view and no dictionary entry.
            if (!MivilinDatabase.Instance.TryGetBasePlaceableData(npc.npcId, out data))
            {
                LogIt.Error(this, "No data for " + npc.npcId);
                return;
            }
            var view = new GameObject(npc.npcId, typeof(PlacematNpcViewModel), typeof(BasePlacematRepositionable));
            view.transform.SetParent(transform, false);
            var viewModel = view.GetComponent<PlacematNpcViewModel>();
            viewModel.Init(this, npc, data.tileSize, Time.time + Random.Range(m_minIdleTime, m_maxIdleTime));
            // uniqueNpcId must not already be shown, or OneToOneDictionary.Add throws.
            m_npcViewModels.Add(npc.uniqueNpcId, viewModel);
            if (anim != null)
            {
                viewModel.SetModel(anim);
            }
            else
            {
                // The loader hands the loaded model to SetModel.
                new CollectionNpcAnimationLoader(viewModel).GetAnimInstance(npc.npcId, data.modelData, viewModel.SetModel, view.transform);
            }
            if (npc.HasCoinBag)
            {
                var bag = new GameObject("coinBag " + npc.uniqueNpcId, typeof(Button));
                bag.transform.SetParent(view.transform, false);
                // The ID is copied into a local, so the click handler keeps this item's ID.
                string uniqueNpcId = npc.uniqueNpcId;
                bag.GetComponent<Button>().onClick.AddListener(() => CoinBagController.CollectCoinBag(uniqueNpcId));
            }
        }

        /// <summary>Moves an item to a location and tile in the model and the save, and shows or hides it.</summary>
        public void SetNpcLocationInData(string uniqueNpcId, string locationId, int2 tilePosition)
        {
            NpcPlacematData[] npcs = m_model.Npcs;
            int index = System.Array.FindIndex(npcs, n => n.uniqueNpcId == uniqueNpcId);
            if (index < 0)
            {
                LogIt.Error(this, "No placed item " + uniqueNpcId);
                return;
            }
            // The array element is changed in place, and the array is then assigned back to Npcs,
            // so the model receives the change whatever its getter returns.
            npcs[index].location = locationId;
            npcs[index].tilePosition = tilePosition;
            m_model.Npcs = npcs;
            LannodexSaveService.Instance.Save(false);

            IPlacematNpcViewModel viewModel;
            bool isShown = m_npcViewModels.TryGetValue(uniqueNpcId, out viewModel);
            // Moved to another location: its view is destroyed and forgotten if shown. Same
            // location and shown: it jumps to the tile, and its target becomes that tile. Same
            // location but not shown: a view is created.
            if (locationId != LocationId)
            {
                if (isShown)
                {
                    Destroy(((PlacematNpcViewModel)viewModel).gameObject);
                    m_npcViewModels.Remove(uniqueNpcId);
                }
            }
            else if (isShown)
            {
                // The TilePosition setter also writes this tile to the data again, through
                // SetNpcTileInData.
                viewModel.TilePosition = tilePosition;
                viewModel.TargetTilePosition = tilePosition;
                viewModel.PlacematLocalPosition = GetLocalCenterPositionFromTilePosition(tilePosition, ((PlacematNpcViewModel)viewModel).TileSize);
            }
            else
            {
                CreateNpc(npcs[index], null);
            }
        }

        /// <summary>A walking character's tile, kept in the model as it goes.</summary>
        internal void SetNpcTileInData(string uniqueNpcId, int2 tilePosition)
        {
            // Unlike SetNpcLocationInData, nothing is saved here. An ID not in the model is
            // ignored.
            NpcPlacematData[] npcs = m_model.Npcs;
            int index = System.Array.FindIndex(npcs, n => n.uniqueNpcId == uniqueNpcId);
            if (index >= 0)
            {
                npcs[index].tilePosition = tilePosition;
            }
        }

        private void Update()
        {
            if (m_model == null)
            {
                return;
            }
            if (m_aiManager == null)
            {
                // The AI is created the first time a frame runs with a model.
                m_aiManager = new PlacematAiManager(this);
            }
            // Walking runs only while no item is being dragged.
            m_aiManager.RunWalkingAiInData(m_dragged == null, m_npcViewModels, m_walkSpeed, m_minIdleTime, m_maxIdleTime);
            Drag();
        }

        /// <summary>
        /// One finger pressed on an item drags it; released, the item takes the free tile nearest
        /// where it was let go.
        /// </summary>
        private void Drag()
        {
            // More than one touch ends the drag without choosing a tile.
            if (Input.touchCount > 1)
            {
                m_dragged = null;
                return;
            }
            Vector3 screen = Input.mousePosition;
            // With a main camera, the screen point becomes a world point. Without one, the raw
            // screen coordinates are used as if they were world coordinates.
            Vector3 local = transform.InverseTransformPoint(Camera.main != null ? Camera.main.ScreenToWorldPoint(screen) : screen);
            if (Input.GetMouseButtonDown(0))
            {
                // Picks the first item that covers the 1×1 tile under the pointer, or none.
                m_dragged = m_npcViewModels.Values.Cast<PlacematNpcViewModel>().FirstOrDefault(n => n.Covers(GetTilePositionFromLocalPosition(local, new int2(1))));
            }
            if (m_dragged == null)
            {
                return;
            }
            // While dragged, the item's centre follows the pointer each frame.
            m_dragged.PlacematLocalPosition = local;
            if (Input.GetMouseButtonUp(0))
            {
                var blocked = new System.Collections.Generic.HashSet<int2>();
                // The blocked tiles are those of every other item, since the dragged one is
                // excluded.
                BasePlacematGrid.FillBlockedTilePositions(ref blocked, m_model, m_dragged.UniqueNpcId);
                int2? tile = BasePlacematGrid.GetNearestVacantTilePosition(GetTilePositionFromLocalPosition(local, m_dragged.TileSize), m_dragged.TileSize, GridSize, blocked);
                // When no vacant tile is found, the item goes back to the tile it had.
                SetNpcLocationInData(m_dragged.UniqueNpcId, LocationId, tile ?? m_dragged.TilePosition);
                m_dragged = null;
            }
        }
    }
}
