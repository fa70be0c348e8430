/*
 * Paints a rainbow rock bubble in the level editor, letting it take over the colour settings of
 * the coloured bubble it replaces. OnClick builds the bubble through GetBubble and passes it to
 * SetCell, which accepts only a RainbowRockBubble. An empty cell gives the rock all six colours, a
 * coloured occupant hands over its mask and randomization settings before being removed and
 * destroyed, and any other occupant stops the paint. The morph variant flag then forces colorless
 * before the rock is normalized and placed.
 */
using UnityEngine;
using System;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;

namespace QuameVio.Lannodex.LevelEditor
{
  public class RainbowRockBubblePaintable : BubblePaintable
  {
    [SerializeField]
    private bool m_isMorphVariant = false;

    public override void OnClick(BubbleShooter.LevelEditor.LevelEditor levelEditor, VectorHex gridPosition)
    {
      Debug.Log("RainbowRockBubblePaintable.OnClick(" + levelEditor + ", " + gridPosition + ") is running.");
      IBubble bubble = GetBubble(levelEditor);
      // A null bubble is logged and nothing is painted.
      if (bubble == null)
      {
        Debug.LogError("Unable to get bubble type " + bubbleType);
        return;
      }
      
      SetCell(levelEditor.board, gridPosition, bubble);
    }

    protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
    {
      RainbowRockBubble rainbowBubble = bubble as RainbowRockBubble;
      // Non-rainbow bubbles are rejected and the board is left untouched.
      if (rainbowBubble == null)
      {
        Debug.LogError("Not a rainbow rock bubble");
        return;
      }

      Debug.Log("RainbowRockBubblePaintable is going to try to paint on the level editor. Checking for bubble at layer " + bubble.layer);
      IBubble existingBubble = board.GetCell(gridPosition, rainbowBubble.layer);
      Debug.Log("RainbowRockBubblePaintable found existing bubble " + existingBubble + " at " + gridPosition);
      
      // Save the existing bubble's set colors
      if (existingBubble != null)
      {
        // Copying mask and randomizer settings lets the rock keep the colour rules of the bubble
        // it replaces.
        var bubbleComp = existingBubble as ColoredBubbleBase;
        if (bubbleComp != null)
        {
          rainbowBubble.isRandomizable = bubbleComp.isRandomizable;
          rainbowBubble.isRandomComplement = bubbleComp.isRandomComplement;
          rainbowBubble.bubbleColorMask = bubbleComp.bubbleColorMask;
          rainbowBubble.randomComplementMethod = bubbleComp.randomComplementMethod;
          rainbowBubble.randomType = bubbleComp.randomType;
          rainbowBubble.colorRandomizer = bubbleComp.colorRandomizer;
        }
        else
        {
          LogIt.Warn(this, "Underlying bubble is not colored bubble");
          // A non-coloured occupant blocks painting; the old bubble stays and the rock is not
          // placed.
          return;
        }
        
        Debug.Log("Removing existing from layer " + rainbowBubble.layer);
        board.RemoveCell(gridPosition, rainbowBubble.layer);
        
        Debug.Log("Destroying the old bubble art.");
        UnityEngine.Object.Destroy(existingBubble.gameObject);
      }
      else
      {
        rainbowBubble.bubbleColorMask = BubbleColorMask.red | BubbleColorMask.yellow 
              | BubbleColorMask.green | BubbleColorMask.blue 
              | BubbleColorMask.purple | BubbleColorMask.teal;
      }
      
      Debug.Log("Setting " + rainbowBubble.GetType() + " to layer " + rainbowBubble.layer);

      // The mask is set to colorless before the flag, so the isMorphVariant setter sees colorless
      // and switches to the morph art.
      if (m_isMorphVariant)
      {
        rainbowBubble.bubbleColorMask = BubbleColorMask.colorless;
        rainbowBubble.isMorphVariant = m_isMorphVariant;
      }
      rainbowBubble.Normalize();
      // Same layer the occupant was looked up and removed from, since rainbowBubble and bubble are
      // one object.
      board.SetCell(gridPosition, rainbowBubble, bubble.layer);
    }
  }
}
