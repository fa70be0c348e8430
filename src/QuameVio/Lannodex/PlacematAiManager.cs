/*
 * Runs the walk, wave and idle logic for NPCs on a placemat grid and is called repeatedly with the
 * current NPC view models. With walking off, each NPC stops and gets a short delay. With walking
 * on, WalkAllNpcs sorts NPCs whose delay has passed into current walkers and candidates. It draws
 * random candidates until ten walk, starts each drawn one walking or waving, moves current walkers
 * toward their target tiles and stops the rest. The scratch collections are fields reused by every
 * call. A destination is accepted only when its footprint and the straight tile path to it avoid
 * blocked tiles and other walkers' targets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class PlacematAiManager
    {
        /// <summary>
        /// Supplies the grid size, the model, the NPC list and the conversions between tiles and
        /// local positions.
        /// </summary>
        private readonly PlacematViewModel m_parentPlacematViewModel;

        /// <summary>
        /// Passed by ref on each destination pick, so it cannot be readonly like the other
        /// collections.
        /// </summary>
        private HashSet<int2> m_blockedPositions = new HashSet<int2>();

        private readonly HashSet<IPlacematNpcViewModel> 
            m_walkingNpcs = new HashSet<IPlacematNpcViewModel>();

        /// <summary>
        /// A list rather than a set, so a random index can be drawn and removed.
        /// </summary>
        private readonly List<IPlacematNpcViewModel> 
            m_availableToWalkNpcs = new List<IPlacematNpcViewModel>();

        private readonly HashSet<IPlacematNpcViewModel> 
            m_npcsToStartWalking = new HashSet<IPlacematNpcViewModel>();

        public PlacematAiManager(PlacematViewModel parent)
        {
            m_parentPlacematViewModel = parent;
        }

        public void RunWalkingAiInData(
            bool walkingEnabled, 
            OneToOneDictionary<string, IPlacematNpcViewModel> placematViewModels, 
            float walkSpeed, 
            float minIdleTime,
            float maxIdleTime)
        {
            // Null view models are logged and nothing changes.
            if (placematViewModels == null)
            {
                LogIt.Warn(this, "RunWalkingAiInData has nulls.");
                return;
            }

            if (!walkingEnabled)
            {
                IdleAllNpcs(placematViewModels, minIdleTime, maxIdleTime);
            }
            else
            {
                WalkAllNpcs(placematViewModels, walkSpeed, minIdleTime, maxIdleTime);
            }
        }

        /// <summary>
        /// minWalkTime and maxWalkTime receive the idle times passed to RunWalkingAiInData.
        /// </summary>
        private void IdleAllNpcs(
            OneToOneDictionary<string, IPlacematNpcViewModel> 
                placematNpcViewModels,
            float minWalkTime,
            float maxWalkTime)
        {
            if(placematNpcViewModels == null)
            {
                LogIt.Error( this, "null placematNpcViewModels");
                return;
            }

            foreach (var npcVM in placematNpcViewModels.Values)
            {
                if (npcVM == null)
                {
                    continue; 
                } 
                // Waving and walking end together here; this is the only place in this class that
                // clears ShouldWave.
                npcVM.IsWalking = false; 
                npcVM.ShouldWave = false;
                npcVM.Direction = Vector2.zero;

                // only update next walk time if they've reached place
                if (Time.time >= npcVM.EarliestWalkTime)
                {
                    npcVM.EarliestWalkTime 
                        = Time.time + Random.Range(0, minWalkTime);
                }

            }
        }

        private void WalkAllNpcs(
            OneToOneDictionary<string, IPlacematNpcViewModel> placematNpcViewModels, 
            float walkSpeed, 
            float minIdleTime, 
            float maxIdleTime)
        {
            // Cleared first so entries from the previous call do not carry into this one.
            m_walkingNpcs.Clear();
            m_availableToWalkNpcs.Clear();
            m_npcsToStartWalking.Clear();

            if (placematNpcViewModels == null)
            {
                return;
            }
            foreach (var npcVM in placematNpcViewModels.Values)
            {
                MivilinData npcData;
                // NPCs without data, or unable to walk, are left out of every list and keep their
                // current state.
                if (!MivilinDatabase.Instance.TryGetMivilinData(npcVM.NpcTypeId, out npcData))
                {
                    continue;
                }

                if (!npcData.CanWalk)
                {
                    continue;
                }

                // NPCs still waiting or waving land in no list, so this call leaves their state
                // untouched.
                if (Time.time < npcVM.EarliestWalkTime || npcVM.ShouldWave)
                {
                    continue;
                }

                if (npcVM.IsWalking)
                {
                    m_walkingNpcs.Add(npcVM);
                }
                else if (!npcVM.ShouldWave)
                {
                    m_availableToWalkNpcs.Add(npcVM);
                }
            }

            // Tops walkers up to ten. With 4 walking and 9 candidates, min(6, 9) = 6 more are
            // needed; 12 walking gives -2, clamped to 0.
            int targetNumWalkers = 10;
            int numMoreWalkersNeeded = 
                targetNumWalkers - m_walkingNpcs.Count;
            numMoreWalkersNeeded =
                Mathf.Min(numMoreWalkersNeeded, m_availableToWalkNpcs.Count);
            numMoreWalkersNeeded = 
                Mathf.Clamp(numMoreWalkersNeeded, 0, targetNumWalkers);
            
            for (int i = 0; i < numMoreWalkersNeeded; i++)
            {
                // The exclusive upper bound keeps the index valid, and removal stops one NPC from
                // being drawn twice.
                int npcIndex = Random.Range(0, m_availableToWalkNpcs.Count);
                m_npcsToStartWalking.Add(m_availableToWalkNpcs[npcIndex]);
                m_availableToWalkNpcs.RemoveAt(npcIndex);
            }

            // The candidates not drawn are the ones that stay idle.
            var idlingNpcs = m_availableToWalkNpcs;

            // Starters are not in m_walkingNpcs, so they only begin moving from the next call on.
            StartWalkOrWave(m_npcsToStartWalking, minIdleTime, maxIdleTime);
            ContinueWalking(m_walkingNpcs, walkSpeed, minIdleTime, maxIdleTime);
            IdleNpcs(idlingNpcs);
        }

        private void IdleNpcs(List<IPlacematNpcViewModel> idlingNpcs)
        {
            if (idlingNpcs == null)
            {
                return;
            }
            
            foreach (var npcVM in idlingNpcs)
            {
                npcVM.IsWalking = false;
                npcVM.Direction = Vector2.zero;
            }
        }

        private void ContinueWalking(
            HashSet<IPlacematNpcViewModel> walkingNpcs, 
            float walkSpeed, 
            float minIdleTime, 
            float maxIdleTime)
        {
            foreach (var npcVM in walkingNpcs)
            {
                MivilinData npcData;
                if (!MivilinDatabase.Instance
                    .TryGetMivilinData(npcVM.NpcTypeId, out npcData))
                {
                    LogIt.Error(this, "Can't find walking npc " + npcVM.NpcTypeId);
                    continue;
                }

                // A zero footprint is logged and the NPC is not moved this call.
                int2 npcSize = npcData.tileSize;
                if (npcSize == new int2(0, 0))
                {
                    LogIt.Error(this, "Should not have a int2.zero tileSize.");
                    continue;
                }

                Vector2 targetTileCenterPosition = 
                    m_parentPlacematViewModel
                    .GetLocalCenterPositionFromTilePosition(npcVM.TargetTilePosition, npcSize);
                // MoveTowards caps the step and never overshoots: at speed 100 and 0.02 s per
                // frame, the NPC moves at most 2 units.
                Vector2 newPlacematLocalPosition = Vector2.MoveTowards(
                    npcVM.PlacematLocalPosition, targetTileCenterPosition, walkSpeed*Time.deltaTime);
                npcVM.PlacematLocalPosition = newPlacematLocalPosition;
                // TilePosition follows the NPC mid-walk and is derived from its new local position
                // on each call.
                int2 newTilePosition = m_parentPlacematViewModel
                        .GetTilePositionFromLocalPosition(newPlacematLocalPosition, npcSize);
                npcVM.TilePosition = newTilePosition;

                if (npcVM != null)
                {
                    npcVM.PlacematLocalPosition = newPlacematLocalPosition;
                    npcVM.IsWalking = true;

                    // Within about 0.32 units (squared distance 0.1), the NPC snaps to the tile
                    // center, stops and waits minIdleTime to maxIdleTime before walking again.
                    if (Vector2.SqrMagnitude(targetTileCenterPosition - newPlacematLocalPosition) < .1f)
                    {
                        newPlacematLocalPosition = 
                            m_parentPlacematViewModel
                                .GetLocalCenterPositionFromTilePosition(npcVM.TargetTilePosition, npcSize);
                        npcVM.PlacematLocalPosition = newPlacematLocalPosition;
                        npcVM.IsWalking = false;
                        npcVM.Direction = Vector2.zero;
                        npcVM.EarliestWalkTime 
                            = Time.time + Random.Range(minIdleTime, maxIdleTime);
                    }
                }
            }
        }

        private void StartWalkOrWave(
            HashSet<IPlacematNpcViewModel> npcsToStartWalking, 
            float minIdleTime,
            float maxIdleTime)
        {
            foreach (var npcVM in npcsToStartWalking)
            {
                // One in four drawn NPCs waves instead, getting an idle delay but no destination.
                bool startWaving = Random.value < .25f;
                if (startWaving)
                {
                    npcVM.ShouldWave = true;
                    npcVM.EarliestWalkTime = 
                        Time.time + Random.Range(minIdleTime, maxIdleTime);
                }
                else
                {
                    BasePlaceableData npcData;
                    if (!MivilinDatabase.Instance
                        .TryGetBasePlaceableData(npcVM.NpcTypeId, out npcData))
                    {
                        LogIt.Error(this, "Can't find walking npc " + npcVM.NpcTypeId);
                        continue;
                    }

                    // A missing record or a zero tileSize logs an error and leaves the NPC idle.
                    int2 npcSize = npcData.tileSize;
                    if (npcSize == new int2(0, 0))
                    {
                        LogIt.Error(this, "Should not have a int2.zero tileSize.");
                        continue;
                    }
                    int2 startPosition = npcVM.TilePosition;
                    int2? destination = PickWalkDestination(startPosition, npcSize, m_parentPlacematViewModel);
                    // With no destination the NPC stays idle; because its delay has passed, it is
                    // a candidate again on the next call.
                    if (destination.HasValue)
                    {
                        npcVM.IsWalking = true;
                        npcVM.Direction = (destination - startPosition) ?? Vector2.zero;
                        npcVM.TargetTilePosition =
                            destination.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the random destination, or a tile on the way to it, is blocked; no
        /// other tile is tried in the same call.
        /// </summary>
        private int2? PickWalkDestination(int2 startPosition, int2 npcSize, PlacematViewModel placematViewModel)
        {
            int xLength = placematViewModel.GridSize.x;
            int yLength = placematViewModel.GridSize.y; 

            // The shared set is filled from the placemat model before walker targets are added to
            // it.
            BasePlacematGrid.FillBlockedTilePositions(
                ref m_blockedPositions,
                placematViewModel.Model,
                null);

            FillWithOtherLannodexTargetTilePosition(m_blockedPositions, placematViewModel.NpcViewModels);

            // npcs are block to their own positions
            for (int x = 0; x < npcSize.x; x++)
            {
                for (int y = 0; y < npcSize.y; y++)
                {
                    m_blockedPositions.Remove(startPosition + new int2(x, y));
                }
            }

            // npc cannot go off grid so random integers need to be less than grid size - (npcSize - 1)
            if (npcSize.x > 1)
            {
                xLength -= npcSize.x - 1;
            }

            if (npcSize.y > 1)
            {
                yLength -= npcSize.y - 1;
            }
            
            int2 destination = new int2(Random.Range(0, xLength), Random.Range(0, yLength));

            // check destination closest coordinate
            for (int x = destination.x; x < destination.x + npcSize.x; x++)
            {
                for (int y = destination.y; y < destination.y + npcSize.y; y++)
                {
                    if (m_blockedPositions.Contains(new int2(x, y)))
                    {
                        LogIt.Garth(this, "Cannot find path as destination (" + x + ", " + y + ") is blocked.");
                        return null;
                    }
                }
            }

            // The line is traced for the anchor tile only, from start to destination.
            List<int2> squaresInPath = 
                LineOverlapCheck.GetSquaresInPath(startPosition, destination);
            foreach(int2 tilePosition in squaresInPath)
            {
                if(tilePosition == startPosition)
                {
                    continue;
                }
                if(m_blockedPositions.Contains(tilePosition))
                {
                    return null;
                }
            }

            return destination;
        }

        private void FillWithOtherLannodexTargetTilePosition(
            HashSet<int2> blockedPositions,
            IPlacematNpcViewModel[] npcViewModels)
        {
            if (blockedPositions == null || npcViewModels == null)
            {
                return;
            }

            // Each NPC with IsWalking true reserves the footprint at its TargetTilePosition, so a
            // new destination cannot overlap a walker's target.
            foreach (var npcExceptCurrentViewModel in npcViewModels)
            {
                if(!npcExceptCurrentViewModel.IsWalking)
                {
                    continue;
                }
                BasePlaceableData npcData;
                if (!MivilinDatabase.Instance
                    .TryGetBasePlaceableData(npcExceptCurrentViewModel.NpcTypeId, out npcData))
                {
                    LogIt.Error(this, "Can't find npc " + npcExceptCurrentViewModel.NpcTypeId);
                    continue;
                }

                // An NPC with a zero tileSize reserves nothing.
                int2 npcSize = npcData.tileSize;
                for (int x = 0; x < npcSize.x; x++)
                {
                    for (int y = 0; y < npcSize.y; y++)
                    {
                        blockedPositions.Add(npcExceptCurrentViewModel.TargetTilePosition + new int2(x, y));
                    }
                }
            }
        }
    }
}
