/*
 * Runs a duplicator bubble that takes the colour of any coloured bubble landing on its cell and
 * that pops any live bubble landing on its position. All duplicators share one static hit colour:
 * OnInterruptBubbleLanding sets it, OnTurnEnd copies it (or colorless) onto each duplicator, and
 * OnSpawn and OnSegmentCleared clear it. The layer setter moves the bubble between board layers,
 * to 1 at turn start and back to 0 after all pops. The bubbleColorMask setter maps the colour to
 * an Animator integer and restarts the art, and the pop routine waits for the pop animation before
 * the base pop sequence.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using Object = UnityEngine.Object;

namespace QuameVio.Lannodex
{
  /// <summary>
  /// This bubble only pops when something hits it.
  /// </summary>
  public class LannodexDuplicatorBubble : BaseBubble, IHandleTurnStart, IHandleBubbleLanded,
    IHandleTurnEnd, IHandleBubbleActionAfterPoppingAll, IHandleInterruptBubbleLanding
  {
    [SerializeField]
    private GameObject m_artPrefab;
    /// <summary>
    /// Static, so one colour is shared by every duplicator; clearing it anywhere clears it for all
    /// of them.
    /// </summary>
    private static BubbleColorMask? mirrorHitColor;

    public override BubbleColorMask bubbleColorMask
    {
      get
      {
        return base.bubbleColorMask;
      }
      set
      {
        base.bubbleColorMask = value;
        if (bubbleArt)
        {
          Animator animator = bubbleArt.GetComponent<Animator>();
          // Animator codes: 1 to 6 for the single colours, 7 for everything, and 0 for anything
          // else, such as colorless or a mix of colours that is not everything.
          var animatorColorInt = 0;
          if (bubbleColorMask.IsEverything())
          {
            animatorColorInt = 7;
          }
          else if (bubbleColorMask == BubbleColorMask.red)
          {
            animatorColorInt = 1;
          }
          else if (bubbleColorMask == BubbleColorMask.yellow)
          {
            animatorColorInt = 2;
          }
          else if (bubbleColorMask == BubbleColorMask.green)
          {
            animatorColorInt = 3;
          }
          else if (bubbleColorMask == BubbleColorMask.teal)
          {
            animatorColorInt = 4;
          }
          else if (bubbleColorMask == BubbleColorMask.blue)
          {
            animatorColorInt = 5;
          }
          else if (bubbleColorMask == BubbleColorMask.purple)
          {
            animatorColorInt = 6;
          }
          animator.SetInteger("Color", animatorColorInt);
          animator.SetTrigger("Reset");
        }
      }
    }
    public override int layer
    {
      get
      {
        return base.layer;
      }
      protected set
      {
        // The old layer is read first so the cell can be moved; the move happens only when this
        // bubble really occupies the old layer, otherwise only the value changes.
        int priorLayer = base.layer;
        base.layer = value;
        if (priorLayer != base.layer
          && board != null
          && board.GetCell(col, row, priorLayer) as LannodexDuplicatorBubble == this)
        {
          board.RemoveCell(col, row, priorLayer);
          board.SetCell(col, row, this, base.layer);
          if (!isPopped)
          {
            // The Unity layer goes back to 0 only while unpopped, because Pop switches it to 8.
            gameObject.layer = 0;
          }
        }
      }
    }
    public override void Pop()
    {
      gameObject.layer = 8;
      base.Pop();
    }
    protected override IEnumerator PopSequenceRoutine()
    {
      Animator animator = bubbleArt.GetComponent<Animator>();
      animator.SetBool("Popping", true);
      // Waits a frame so the Popping bool can start its transition; checked at once, the loop
      // could see neither transition nor pop state and end early.
      yield return new WaitForEndOfFrame();

      // Keeps waiting while in transition or until Duplicator_Pop has played through once
      // (normalizedTime reaches 1).
      while (animator.IsInTransition(0)
        || (animator.GetCurrentAnimatorStateInfo(0).IsName("Duplicator_Pop")
          && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f))
      {
        yield return new WaitForEndOfFrame();
      }

      yield return StartCoroutine(base.PopSequenceRoutine());
    }

    public override void Load(Dictionary<string, object> saveData)
    {
      base.Load(saveData);
      // Goes through the layer setter, so a bubble already on the board is moved to the loaded
      // layer; a missing "layer" key throws.
      layer = Convert.ToInt32(saveData["layer"]);
    }
    
    public override Dictionary<string, object> GetSaveData()
    {
      Dictionary<string, object> saveData = base.GetSaveData();
      // Always saves 0, whatever the current layer is.
      saveData.Add("layer", 0);
      return saveData;
    }

    #region Method Callbacks

    public override void OnSpawn()
    {
      SetArt(m_artPrefab, artPlacement);
      mirrorHitColor = null;

      base.OnSpawn();
    }

    public void OnBubbleLanded(IBubble bubble)
    {
      // Bubbles already popped, scheduled to pop or dropped are skipped, so Pop runs once per
      // landing bubble.
      if (bubble.Position == Position && bubble.isPopped == false && bubble.isScheduledToPop == false && bubble.isDropped == false)
      {
        bubble.Pop();
      }
    }

    public void OnSegmentCleared()
    {
      mirrorHitColor = null;
    }

    public void OnTurnStart()
    {
      gameObject.layer = 0;
      layer = 1;
    }

    public virtual void OnTurnEnd()
    {
      // Dropped, popping or unpoppable duplicators keep their colour.
      if (isDropped || isScheduledToPop || isPopped || !isPoppable)
      {
        return;
      }
      if (mirrorHitColor != null)
      {
        // Writes only on change, since each write fires the animator Reset.
        if(bubbleColorMask != mirrorHitColor)
        {
          bubbleColorMask = (BubbleColorMask)mirrorHitColor;
        }
      }
      else
      {
        // With no coloured hit since the last clear, the duplicator turns colorless at turn end.
        bubbleColorMask = BubbleColorMask.colorless;
      }
    }

    public void OnBubbleActionAfterPoppingAll()
    {
      layer = 0;
    }


    #endregion

    #region IHandleInterruptBubbleLanding
    public bool OnInterruptBubbleLanding(IBubble landingBubble, VectorHex position)
    {
      // Only Colored-type bubbles landing on this exact position record a colour; true is returned
      // in every case.
      if (position == Position && landingBubble.bubbleType == (int)BubbleType.Colored)
      {
        ColoredBubble cb = landingBubble as ColoredBubble;
        mirrorHitColor = cb.bubbleColorMask;
        bubbleColorMask = (BubbleColorMask)mirrorHitColor;
      }
      return true;
    } 
    #endregion
  }
}
