/*
 * Paints a bubble into the level editor board at one grid position: whatever sits there on layers
 * 1 and 0 is removed from the board and its GameObject destroyed, then the new bubble is placed on
 * layer 1.
 */
using System;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
  public class LannodexDuplicatorBubblePaintable : BubblePaintable
  {
    protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
    {
      IBubble existingBubble = board.GetCell(gridPosition, 1);
      if (existingBubble != null)
      {
        board.RemoveCell(gridPosition, 1);
        
        UnityEngine.Object.Destroy(existingBubble.gameObject);
      }

      existingBubble = board.GetCell(gridPosition, 0);
      if (existingBubble != null)
      {
        board.RemoveCell(gridPosition, 0);
        
        UnityEngine.Object.Destroy(existingBubble.gameObject);
      }

      Debug.Log("Setting " + bubble.GetType() + " to layer " + bubble.layer);
      // Always placed on layer 1, whatever layer the log line above reports for the bubble, so
      // layer 0 at this cell is left empty.
      board.SetCell(gridPosition, bubble, 1);
    }
  }
}
