using UnityEngine;
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using Object = UnityEngine.Object;

namespace QuameVio.Lannodex
{
  /// <summary>
  /// A bubble that can pop binary colors. When it pops, it pops all of those colors.
  /// </summary>
  public class RainbowRockBubble : ColoredBubble, IHandleTurnStart, IHandleBubbleTouchBeforeActivation, IHandleBubblePop
  {
    /// <summary>
    /// Art shown in place of the normal art when a morph variant has no colour of its own yet.
    /// </summary>
    [SerializeField]
    private ColorGameObjectPlacement m_morphVariantArt;

    /// <summary>
    /// The colour this rock actually reacts to; the public getter always reports colorless, so
    /// matching logic reads this field instead.
    /// </summary>
    private BubbleColorMask m_rainbowRockColor;
    const string IsMorphVariantKey = "isMorphVariant";

    /// <summary>
    /// Reporting colorless keeps the rock out of ordinary colour matching and out of the board
    /// colour scan in GetBubbleColorsOnBoard.
    /// </summary>
    public override BubbleColorMask bubbleColorMask
    {
      get
      {
        return BubbleColorMask.colorless;
      }
      set
      {
        base.bubbleColorMask = value;
        m_rainbowRockColor = value;

        // Both setters apply the morph art, so the result is the same whichever of colour and
        // morph flag is set first.
        if (isMorphVariant && m_rainbowRockColor == BubbleColorMask.colorless)
        {
          SetArt(m_morphVariantArt.gameObject, m_morphVariantArt.placement);
        }
      }
    }

    private bool m_isMorphVariant;
    public bool isMorphVariant
    {
      private get
      {
        return m_isMorphVariant;
      }

      set
      {
        m_isMorphVariant = value;
        if (isMorphVariant && m_rainbowRockColor == BubbleColorMask.colorless)
        {
          SetArt(m_morphVariantArt.gameObject, m_morphVariantArt.placement);
        }
      }
    }
    
    /// <summary>
    /// Resets per-spawn state, so a pooled instance starts its colour cycle, built from the new
    /// level's colours, and activation afresh.
    /// </summary>
    public override void OnSpawn()
    {
      currentColorIndex = 0;
      colorSequence = null;
      m_isActivated = false;
      base.OnSpawn();
    }

    public override void Pop()
    {
      base.Pop();
      Activate();
    }

    /// <summary>
    /// Because this bubble is not goal, we don't have control of the bubble list as much and don't know which bubbles are dropping or popping.
    /// This bubble will iterate over this list once per turn checking if color is in it. If it is, it will be set to that color. While a cache of
    /// the values would work; with this bubble, it is effectively the same amount of work and there are only a few of them per board.
    /// </summary>
    /// NOTE: For this bubble we will always do the fill method not remove, so NEVER set to colorless
    private static BubbleColorMask cachedBubbleColorsOnBoard;
    /// <summary>
    /// Shared by every rock, so the board scan runs at most once per frame, that is once per turn
    /// start, not once per rock.
    /// </summary>
    private static int lastUpdated = -1;
    public override void Load(Dictionary<string, object> saveData)
    {
      base.Load(saveData);
      object data = null;
      if (saveData.TryGetValue(IsMorphVariantKey, out data))
      {
        isMorphVariant = Convert.ToBoolean(data);
      }
      else
      {
        // Missing key leaves isMorphVariant unchanged, so a save without it loads as whatever the
        // instance already held.
        LogIt.Error(this, "No visible key found.");
      }
    }
    
    public override Dictionary<string, object> GetSaveData()
    {
      Dictionary<string, object> saveData = base.GetSaveData();
      saveData[IsMorphVariantKey] = isMorphVariant;
      return saveData;
    }

    private int currentColorIndex;
    private List<BubbleColorMask> colorSequence;

    public void OnTurnStart()
    {
      if (isMorphVariant)
      {
        // Every rock's turn start runs in the same frame, so the rescan is skipped only when
        // another rock has already scanned the board for this turn.
        if (Time.frameCount != lastUpdated)
        {
          cachedBubbleColorsOnBoard = GetBubbleColorsOnBoard(board);
          lastUpdated = Time.frameCount;
        }

        NextColor();
      }
    }

    private BubbleColorMask GetBubbleColorsOnBoard(IBoard board)
    {
      BubbleColorMask bubbleColorsOnBoard = BubbleColorMask.colorless;
      if (board == null)
      {
        LogIt.Error(this, "null board");
        return bubbleColorsOnBoard;
      }

      IBubble[] allBubbles = board.cells;
      if (allBubbles == null)
      {
        LogIt.Error(this, "null allBubbles");
        return bubbleColorsOnBoard;
      }

      for (int i = 0; i < allBubbles.Length; i++)
      {
        IBubble bubble = allBubbles[i];
        if (bubble == null)
        {
          continue;
        }

        // Bubbles leaving the board and morph bubbles are skipped, so the rock only cycles to
        // colours that will still be there.
        if (bubble.isPopped || bubble.isDropped || bubble.isScheduledToPop || bubble is MorphBubble)
        {
          continue;
        }

        bubbleColorsOnBoard |= bubble.bubbleColorMask;
      }
      
      return bubbleColorsOnBoard;
    }

    private void SetSequence()
    {
      colorSequence = new List<BubbleColorMask>();

      var levelColors = board.levelBubbleColors.GetEnumerable();
      foreach (var color in levelColors)
      {
        colorSequence.Add(color);
      }

      // Fisher–Yates shuffle: each slot swaps with a random slot at or after it, giving every
      // ordering of the level colours equal odds.
      for (int i = 0; i < colorSequence.Count; ++i)
      {
        BubbleColorMask temp = colorSequence[i];
        int randomIndex = UnityEngine.Random.Range(i, colorSequence.Count);
        colorSequence[i] = colorSequence[randomIndex];
        colorSequence[randomIndex] = temp;
      }
    }

    
    private BubbleColorMask GetNextColor()
    {
      // With no colours left on the board the current colour is kept; otherwise the loop below
      // would never find a match and spin forever.
      if (cachedBubbleColorsOnBoard.GetLength() == 0)
      {
        return m_rainbowRockColor;
      }
      
      // Advances before testing, so the current colour is only kept if it is the sole one on the
      // board. Example with 3 colours at index 2: tries index 0, then 1.
      do
      {
        currentColorIndex = (currentColorIndex + 1) % colorSequence.Count;
      } while (!cachedBubbleColorsOnBoard.IsColor(colorSequence[currentColorIndex]));
      
      return colorSequence[currentColorIndex];
    }
    
    private void NextColor()
    {
      if (colorSequence == null)
      {
        // The sequence is built lazily on the first turn, once the board and its level colours are
        // available.
        SetSequence();
      }
      bubbleColorMask = GetNextColor();
    }

    private bool m_isActivated;

    public override void Activate()
    {
      // Guard against re-entry, since popping neighbours can bring a pop back to this rock.
      if (m_isActivated)
      {
        return;
      }

      m_isActivated = true;

      // Goes through all the neighbors, if the bubble is not currently popping, it sets each bubble that resides in the neighbor hex.
      VectorHex[] neighbors = new VectorHex[]
      {
        new VectorHex(),
        new VectorHex(),
        new VectorHex(),
        new VectorHex(),
        new VectorHex(),
        new VectorHex()
      };
      VectorHex position = VectorHex.FromColumnRowCoordinates(col, row);
      VectorHex.GetNeighborsNonAlloc(position, neighbors);

      for (int i = 0; i < neighbors.Length; ++i)
      {
        VectorHex neighbor = neighbors[i];
        if (board.IsValidGridPosition(neighbor) == false)
          continue;

        List<IBubble> bubbles = board.GetCells(neighbor);
        if (bubbles != null && bubbles.Count > 0)
        {
          for (int bubbleDepth = 0; bubbleDepth < bubbles.Count; ++bubbleDepth)
          {
            IBubble ibubble = bubbles[bubbleDepth];
            if (ibubble == null)
              continue;
            if (ibubble.isScheduledToPop)
              continue;

            if (ibubble.bubbleColorMask.HasColor() == true)
            {
              // Pops ripple outward 0.05 s per step of distance. Example: a bubble 4 steps from
              // the start pops at m_schedulePopDelay + 0.2.
              float schedulePopDelay = m_schedulePopDelay;
              float timePerBubble = .05f;

              if (ibubble.bubbleColorMask.IsSingleColor())
              {
                var bubbleDistances = GetConnectedBubblesWithSameColor(ibubble, ibubble.bubbleColorMask);
                for (int cnx = 0; cnx < bubbleDistances.Count; ++cnx)
                {
                  var bubbleDistance = bubbleDistances[cnx];
                  bubbleDistance.bubble.wasPoppedBy = PopCondition.Match;
                  bubbleDistance.bubble.SchedulePop(schedulePopDelay + timePerBubble * bubbleDistance.distance, false);
                }
              }
              else
              {
                // Multi-colour bubbles are flood-filled once per colour and merged here, so a
                // bubble reached by several colours is scheduled only once.
                Dictionary<IBubble, BubbleDistance> bubblesWithSameColorAndDistance = new Dictionary<IBubble, BubbleDistance>();

                // For bubbles that have both colors or all colors, we need to catch all connections.
                var colors = ibubble.bubbleColorMask.GetEnumerable(); // This still ends up doing a lot of garbage creation
                foreach (var color in colors)
                {
                  var bubblesWithSameColorAndDistancePerColor = GetConnectedBubblesWithSameColor(ibubble, color);

                  for (int cnx = 0; cnx < bubblesWithSameColorAndDistancePerColor.Count; ++cnx)
                  {
                    var bubbleDistance = bubblesWithSameColorAndDistancePerColor[cnx];
                    // But since we go over each color's connectivity separately, we need to "combine" it ourselves.
                    if (bubblesWithSameColorAndDistance.ContainsKey(bubbleDistance.bubble))
                    {
                      // Use the highest distance for this bubble because the animation starts at the
                      // highest distance so we want all connected bubbles to start at once.
                      bubblesWithSameColorAndDistance[bubbleDistance.bubble].distance = Math.Max(bubblesWithSameColorAndDistance[bubbleDistance.bubble].distance, bubbleDistance.distance);
                    }
                    else
                    {
                      bubblesWithSameColorAndDistance.Add(bubbleDistance.bubble, bubbleDistance);
                    }
                  }
                }

                foreach (var kvpPair in bubblesWithSameColorAndDistance)
                {
                  var bubbleDistance = kvpPair.Value;
                  bubbleDistance.bubble.wasPoppedBy = PopCondition.Match;
                  bubbleDistance.bubble.SchedulePop(schedulePopDelay + timePerBubble * bubbleDistance.distance, false);
                }
              }
            }
            else if (ibubble.isDropped == false && ibubble.isPopped == false && ibubble.isPoppable == true)
            {
              // Colourless neighbours are only chained if they are cover or rock bubbles; others
              // are left in place.
              if (ibubble is CoverBubble || ibubble is RainbowRockBubble)
              {
                // Cast to baseBubble to get isChainable. If its not a base bubble, this should not happen anyway
                // and this would break.
                BaseBubble bubble = ibubble as BaseBubble;
                if (bubble == null)
                  continue;

                ibubble.SchedulePop(0.0f, bubble.isChainable);
              }
            }
          }
        }
      }

      // The rock pops itself after its neighbours are scheduled, at the base delay.
      SchedulePop(m_schedulePopDelay, false);

      base.Activate();
    }

    private List<BubbleDistance> GetConnectedBubblesWithSameColor(IBubble firstBubble, BubbleColorMask testColor)
    {
      List<BubbleDistance> matches = new List<BubbleDistance>();
      // HashSet to track visited bubbles, I know we can also do this by flagging each node and removing the flags later on post loop,
      // but this is cleaner and more optimized for multi-threaded environments like ours - popping multiple bubbles at once,
      // which will cause some bubbles to be visited more then once and can cause issues.
      HashSet<IBubble> visited = new HashSet<IBubble>();
      
      // queue for the BFS algorithm
      List<BubbleDistance> queue = new List<BubbleDistance>();
      // Mirrors queue order so that membership tests match the queue; both lists must be added to
      // and removed from together.
      List<IBubble> queuedBubbles = new List<IBubble>();
      
      // Check if starting bubble is of color, return early if not.
      if (firstBubble.bubbleColorMask.HasColor() == false)
        return matches;

      // A non-poppable start returns an empty list, so nothing around it is scheduled.
      if (firstBubble.isPoppable == false)
        return matches;
      
      // Add the starting node to the queue and work with it.
      queue.Add(new BubbleDistance(firstBubble, 0));
      queuedBubbles.Add(firstBubble);
      
      VectorHex[] tempNeighborBuffer = new VectorHex[6];
      while (queue.Count > 0)
      {
        BubbleDistance current = queue[0];  // get the first node
        
        matches.Add(current);  // add it to the matches list, later on if queue is empty, this function will return these bubbles
        visited.Add(current.bubble);  // don't forget to add it to visited list
        
        // Remove from queue
        queue.RemoveAt(0);
        queuedBubbles.RemoveAt(0);
        
        current.bubble.Position.GetNeighborsNonAlloc(tempNeighborBuffer);
        foreach (VectorHex neighbor in tempNeighborBuffer)
        {
          if (board.IsValidGridPosition(neighbor) == false)
            continue;
          
          List<IBubble> bubbles = board.GetCells(neighbor);
          if (bubbles != null && bubbles.Count > 0)
          {
            for (int i = 0; i < bubbles.Count; ++i)
            {
              IBubble neighborBubble = bubbles[i];
              if (neighborBubble == null)
                continue;

              if (neighborBubble.isPoppable == false)
                continue;
              
              // Skipping visited and queued bubbles stops the fill from enqueuing one bubble twice
              // when two paths reach it.
              if (visited.Contains(neighborBubble) || queuedBubbles.Contains(neighborBubble))
                continue;
              
              // Bubbles already scheduled by another pop are left out, so their delay is not
              // overwritten.
              if (neighborBubble.isScheduledToPop)
                continue;
              
              if (neighborBubble.bubbleColorMask.IsColor(testColor) == false)
                continue;
              
              // If this is a different color bubble, don't add to the queue,
              // otherwise that bubble can have all its neighbors checked.
              queue.Add(new BubbleDistance(neighborBubble, current.distance  + 1));
              queuedBubbles.Add(neighborBubble);
            }
          }
        }
      }

      return matches;
    }

    
    public void OnBubbleTouchBeforeActivation(IBubble bubble)
    {
      if (Position.IsNeighbor(bubble.Position) == true)
      {
        // Conditions: rainbow color and not demonic/chained/cavern extras. OR
        // Conditions: a color and bubble color and is a neighbor.
        if (m_rainbowRockColor == BubbleColorMask.colorless && !isMorphVariant)
        {
          Pop();
          return;
        }
        if (bubble.bubbleColorMask.IsColor(m_rainbowRockColor) == true)
        {
          Pop();
          return;
        }
      }
    }

    public void OnBubblePopped(IBubble bubble)
    {
      // Avoids scheduling a second pop on a rock already leaving the board.
      if (isPopped || isDropped || isScheduledToPop)  // Skip activation if its already popping / dropped.
        return;

      // Only match pops of a neighbour trigger the rock; falls and other pop causes do not.
      if (Position.IsNeighbor(bubble.Position) == false || bubble.wasPoppedBy != PopCondition.Match)
        return;

      if (bubble.bubbleColorMask == BubbleColorMask.colorless)
        return;

      // Conditions: rainbow color. OR
      // Conditions: a color and bubble color and is a neighbor.
      if (m_rainbowRockColor == BubbleColorMask.colorless
        || bubble.bubbleColorMask.IsColor(m_rainbowRockColor) == true)
      {
        SchedulePop(0f, false);
        return;
      }
    }

    public void OnBubblePopEnded(IBubble bubble)
    {}
  }
}
