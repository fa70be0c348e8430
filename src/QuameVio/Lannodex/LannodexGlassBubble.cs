using UnityEngine;
using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex 
{
  public class LannodexGlassBubble : BaseBubble, IHandleBubbleTouchBeforeActivation
  {
    [SerializeField]
    private GameObject m_artPrefab;
    private VectorHex[] m_immediateNeighbors;

    public override void OnSpawn()
    {
      SetArt(m_artPrefab, artPlacement);
      base.OnSpawn();

      if (m_immediateNeighbors == null)
      {
        m_immediateNeighbors = new VectorHex[6];
        for (int i = 0; i < m_immediateNeighbors.Length; i++)
        {
          m_immediateNeighbors[i] = new VectorHex();
        }
      }
    }
    
    public override void Activate()
    {
      // The list always contains at least the start bubble when it is poppable, so the >= 1 check
      // only fails for non-poppable glass.
      List<BubbleDistance> bubblesToPop = GetConnectedGlassBubble(this);
      if (bubblesToPop.Count >= 1)
      {        
        m_wasPoppedBy = PopCondition.Match;
        float schedulePopDelay = 0f;
        // Glass shatters outward at 0.1 s per link. Example: glass 3 links away pops 0.3 s after
        // the first.
        float timePerBubble = 0.1f;
        foreach (var bubbleDistance in bubblesToPop)
        {
          // set this so that it shows spark fx and particles on pop
          bubbleDistance.bubble.wasPoppedBy = PopCondition.Match;
          bubbleDistance.bubble.SchedulePop(schedulePopDelay + timePerBubble * bubbleDistance.distance, false);
        }
      }

      base.Activate();
    }

    protected virtual List<BubbleDistance> GetConnectedGlassBubble(IBubble firstBubble)
    {
      List<BubbleDistance> matches = new List<BubbleDistance>();
      // HashSet to track visited bubbles, I know we can also do this by flagging each node and removing the flags later on post loop,
      // but this is cleaner and more optimized for multi-threaded environments like ours - popping multiple bubbles at once,
      // which will cause some bubbles to be visited more then once and can cause issues.
      HashSet<IBubble> visited = new HashSet<IBubble>();
      
      // queue for the BFS algorithm
      List<BubbleDistance> queue = new List<BubbleDistance>();
      List<IBubble> queuedBubbles = new List<IBubble>();
      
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

          // Only layer 0 is read, so glass on other layers does not chain.
          IBubble neighborBubble = board.GetCell(neighbor.col, neighbor.row, 0);
          
          if (neighborBubble == null)
            continue;

          if (neighborBubble.isPoppable == false)
            continue;
          
          if (visited.Contains(neighborBubble) || queuedBubbles.Contains(neighborBubble))
            continue;
          
          if (neighborBubble.isScheduledToPop)
            continue;

          // Only glass joins the fill, so the chain stops at any other bubble type.
          if (neighborBubble is LannodexGlassBubble == false)
            continue;

          // Only glass bubbles are added to the queue,
          // so only they can have all their neighbors checked.
          queue.Add(new BubbleDistance(neighborBubble, current.distance + 1));
          queuedBubbles.Add(neighborBubble);
        }
      }

      return matches;
    }


    #region IHandleBubbleTouchBeforeActivation
      
    public void OnBubbleTouchBeforeActivation(IBubble bubble)
    {
      // Any non-null touch shatters the glass, whatever its colour.
      if (bubble != null)
      {
        Activate();
      }
    }
    #endregion
  }
}
