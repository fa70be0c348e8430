/*
 * Init must come before each Load, because it stops running coroutines, destroys the old board's
 * bubbles and resets the turn count and every flag. Load then builds a Board from the level data,
 * spawns each bubble into it, and prepares the launcher and, for play, the queue. Begin opens the
 * first turn. ShotThrown and Land come in from the same assembly; Land runs one coroutine per shot
 * that places, matches and settles the board, then decides between a win, a loss or the next turn.
 * The private flags feed CanShoot, so no shot is allowed while a turn resolves, the game is
 * paused, won or finished, a shot is flying or the queue has nothing ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Runs a level's board: loads it, takes the launcher's shots, and plays each turn out. A shot
    /// lands, touches its neighbours, matches; when the pops are over the loose bubbles drop, and
    /// the turn ends. The level is won when its goals are met and lost when no bubbles are left.
    /// </summary>
    public class BubbleShooter : MonoBehaviour
    {
        /// <summary>
        /// Key for a bubble's colour in the level dictionaries; ColoredBubbleBase reads its colour
        /// under the same key.
        /// </summary>
        private const string ColorKey = "color";

        [SerializeField] private BubbleLauncher m_bubbleLauncher;
        [SerializeField] private BubbleQueue m_bubbleQueue;
        [SerializeField] private ColoredBubble m_coloredBubblePrefab;
        [SerializeField] private int m_columns = 10;
        [SerializeField] private int m_rows = 14;
        /// <summary>
        /// How many bubbles SecondChance adds to the queue.
        /// </summary>
        [SerializeField] private int m_secondChanceBubbles = 5;
        /// <summary>
        /// Seconds the win sequence waits after the bonus, cut short by a skip.
        /// </summary>
        [SerializeField] private float m_winSequenceSeconds = 1f;

        private bool m_inputEnabled;
        /// <summary>
        /// True from the start of ResolveTurnRoutine until the turn has settled and ended, which
        /// keeps CanShoot false for that whole time.
        /// </summary>
        private bool m_isResolving;
        private bool m_isPaused;
        private bool m_isWon;
        private bool m_isFinished;
        /// <summary>
        /// Update only listens for the skip tap while this is true.
        /// </summary>
        private bool m_inWinSequence;

        /// <summary>The player pressed to skip the celebration of the win.</summary>
        protected bool isWinSequenceSkipped { get; private set; }

        public event Action WinEventStart;
        public event Action WinSequenceSkippedEvent;
        public event Action GameWonEvent;
        public event Action GameLostEvent;
        public event Action<bool> InputEnabledChangeEvent;

        public Board Board { get; private set; }

        public BubbleLauncher BubbleLauncher
        {
            get { return m_bubbleLauncher; }
        }

        public BubbleQueue BubbleQueue
        {
            get { return m_bubbleQueue; }
        }

        /// <summary>Shots taken in this level.</summary>
        public int TurnCount { get; private set; }

        public int levelIndex { get; private set; }

        public ILevelData levelData { get; private set; }

        public bool InputEnabled
        {
            get { return m_inputEnabled; }
            // The event fires only on a real change, so setting the same value twice raises it
            // once.
            set
            {
                if (m_inputEnabled != value)
                {
                    m_inputEnabled = value;
                    InputEnabledChangeEvent?.Invoke(value);
                }
            }
        }

        public bool CanShoot
        {
            get
            {
                // Every condition must hold; for example, a queue whose activeBubble is null makes
                // this false even with input on.
                return InputEnabled && !m_isPaused && !m_isResolving && !m_isWon && !m_isFinished && Board != null &&
                       !m_bubbleLauncher.isFlying && m_bubbleQueue.activeBubble != null;
            }
        }

        /// <summary>Empties the board for a new load.</summary>
        public virtual void Init()
        {
            // Without this, a turn or win coroutine still running would go on working on a board
            // that is about to be destroyed.
            StopAllCoroutines();
            if (Board != null)
            {
                foreach (IBubble bubble in Board.bubbles)
                {
                    Destroy(bubble.gameObject);
                }
            }
            Board = null;
            TurnCount = 0;
            // Clears every turn and outcome flag, so a reloaded level starts neither won, finished
            // nor paused.
            m_isResolving = m_isPaused = m_isWon = m_isFinished = m_inWinSequence = false;
            isWinSequenceSkipped = false;
            InputEnabled = false;
        }

        /// <summary>Builds the level's board; unless it is only being looked at, the queue is filled too.</summary>
        public virtual void Load(ILevelData levelData, int levelIndex, bool isEditing)
        {
            this.levelData = levelData;
            this.levelIndex = levelIndex;
            // Starts colourless and gains each colour found below, so the board knows every colour
            // the level uses.
            var colors = BubbleColorMask.colorless;
            var placed = new List<KeyValuePair<VectorHex, Dictionary<string, object>>>();
            // Each non-empty entry becomes a Colored bubble at (column, row); for example,
            // rows[1][3] = "red" gives VectorHex(3, 1) with color "red".
            for (int row = 0; row < levelData.rows.Count; row++)
            {
                for (int col = 0; col < levelData.rows[row].Length; col++)
                {
                    if (!string.IsNullOrEmpty(levelData.rows[row][col]))
                    {
                        placed.Add(new KeyValuePair<VectorHex, Dictionary<string, object>>(new VectorHex(col, row),
                            new Dictionary<string, object> { { "kind", "Colored" }, { ColorKey, levelData.rows[row][col] } }));
                    }
                }
            }
            // Other bubbles carry their own "col" and "row", and their whole dictionary is passed
            // on as save data.
            foreach (Dictionary<string, object> bubble in levelData.bubbles)
            {
                placed.Add(new KeyValuePair<VectorHex, Dictionary<string, object>>(
                    new VectorHex(Convert.ToInt32(bubble["col"]), Convert.ToInt32(bubble["row"])), bubble));
            }
            foreach (var bubble in placed)
            {
                object color;
                if (bubble.Value.TryGetValue(ColorKey, out color))
                {
                    // Enum.Parse takes the colour by name and throws if the name is not a
                    // BubbleColorMask member; a comma-separated list such as "red, blue" parses as
                    // several flags.
                    colors |= (BubbleColorMask)Enum.Parse(typeof(BubbleColorMask), Convert.ToString(color));
                }
            }
            // The board is made only after every bubble has been scanned, so it gets the full
            // colour set before any bubble is placed.
            Board = new Board(m_columns, m_rows, colors);
            // Subscribed before spawning, so pops and drops from the first bubble on reach the
            // hooks.
            Board.BubblePoppedEvent += OnBubblePopped;
            Board.BubbleDroppedEvent += OnBubbleDropped;
            foreach (var bubble in placed)
            {
                Spawn(Convert.ToString(bubble.Value["kind"]), bubble.Key, bubble.Value);
            }
            m_bubbleLauncher.Init(this);
            // While editing, only the board and launcher are set up; the queue stays unfilled.
            if (!isEditing)
            {
                m_bubbleQueue.Fill(this, levelData.bubbleCount);
            }
        }

        /// <summary>The prefab of a kind of bubble named in level data.</summary>
        protected virtual BaseBubble GetBubblePrefab(string kind)
        {
            // Only "Colored" is known here; any other kind gives null unless a subclass overrides
            // this, and Spawn then logs it and skips that bubble.
            return kind == "Colored" ? m_coloredBubblePrefab : null;
        }

        private void Spawn(string kind, VectorHex cell, Dictionary<string, object> saveData)
        {
            BaseBubble prefab = GetBubblePrefab(kind);
            if (prefab == null)
            {
                LogIt.Error(this, "No bubble of kind " + kind);
                return;
            }
            BaseBubble bubble = Instantiate(prefab, transform);
            // OnSpawn runs before Load, so the saved data is applied over the spawn defaults, and
            // the bubble then goes into the layer it reports.
            bubble.OnSpawn();
            bubble.Load(saveData);
            Board.SetCell(cell, bubble, bubble.layer);
        }

        /// <summary>A plain bubble for the launcher.</summary>
        public ColoredBubble CreateShot(BubbleColorMask color)
        {
            // The shot stays under the queue's transform until it lands, when ResolveTurnRoutine
            // moves it under the board.
            ColoredBubble shot = Instantiate(m_coloredBubblePrefab, m_bubbleQueue.transform);
            shot.OnSpawn();
            shot.bubbleColorMask = color;
            return shot;
        }

        /// <summary>The first turn starts.</summary>
        public virtual void Begin()
        {
            StartTurn();
        }

        internal void ShotThrown()
        {
            TurnCount++;
        }

        internal void Land(ColoredBubble shot, VectorHex cell)
        {
            StartCoroutine(ResolveTurnRoutine(shot, cell));
        }

        private IEnumerator ResolveTurnRoutine(ColoredBubble shot, VectorHex cell)
        {
            m_isResolving = true;
            bool landed = true;
            // Every handler is asked, because &= evaluates each call even after a false; a single
            // false stops the landing.
            Board.Notify<IHandleInterruptBubbleLanding>(handler => landed &= handler.OnInterruptBubbleLanding(shot, cell));
            if (landed)
            {
                shot.transform.SetParent(transform, true);
                // Shots always take layer 0.
                Board.SetCell(cell, shot, 0);
                Board.Notify<IHandleBubbleLanded>(handler => handler.OnBubbleLanded(shot));
                // A hex cell has six neighbours; those off the grid give an empty list, so nothing
                // there is touched.
                var neighbors = new VectorHex[6];
                cell.GetNeighborsNonAlloc(neighbors);
                foreach (VectorHex neighbor in neighbors)
                {
                    foreach (IBubble touched in Board.IsValidGridPosition(neighbor) ? Board.GetCells(neighbor) : new List<IBubble>())
                    {
                        (touched as IHandleBubbleTouchBeforeActivation)?.OnBubbleTouchBeforeActivation(shot);
                    }
                }
                // A touch handler may already have popped the shot or scheduled its pop; then it
                // is not set off again.
                if (!shot.isPopped && !shot.isScheduledToPop)
                {
                    ActivateShot(shot);
                }
            }
            else
            {
                // A refused shot is destroyed, but the turn still settles and ends below, and the
                // queue is still checked.
                Destroy(shot.gameObject);
            }
            yield return StartCoroutine(SettleRoutine());
            Board.Notify<IHandleTurnEnd>(handler => handler.OnTurnEnd());
            OnTurnEnd();
            m_isResolving = false;
            // The win is checked before the loss, so a shot that meets the goals with the last
            // bubble wins.
            if (AreGoalsMet())
            {
                StartCoroutine(WinSequenceRoutine());
            }
            else if (m_bubbleQueue.bubbleCount <= 0)
            {
                InputEnabled = false;
                GameLostEvent?.Invoke();
            }
            else
            {
                StartTurn();
            }
        }

        /// <summary>What a shot does once it has landed: by default it is set off.</summary>
        protected virtual void ActivateShot(ColoredBubble shot)
        {
            shot.Activate();
        }

        /// <summary>Waits for the pops under way, then the loose bubbles drop.</summary>
        protected IEnumerator SettleRoutine()
        {
            // The do-while waits at least one frame before checking, then keeps waiting while any
            // bubble on the board still has a pop scheduled.
            do
            {
                yield return null;
            }
            while (Board.bubbles.Exists(b => b.isScheduledToPop));
            Board.Notify<IHandleBubbleActionAfterPoppingAll>(handler => handler.OnBubbleActionAfterPoppingAll());
            // Loose bubbles drop only after the after-popping handlers have run.
            Board.DropLooseBubbles();
        }

        protected void StartTurn()
        {
            // Handlers act on the board first, then the queue refreshes, and input is turned on
            // last.
            Board.Notify<IHandleTurnStart>(handler => handler.OnTurnStart());
            m_bubbleQueue.Refresh();
            InputEnabled = true;
        }

        /// <summary>Whether the level's goals are met: by default, the board is clear.</summary>
        protected virtual bool AreGoalsMet()
        {
            // By default the goal is met once Board.bubbles holds no bubble at all.
            return Board.bubbles.Count == 0;
        }

        protected virtual void OnBubblePopped(IBubble bubble)
        {
        }

        protected virtual void OnBubbleDropped(IBubble bubble)
        {
        }

        /// <summary>A turn has played out, before its win or loss.</summary>
        protected virtual void OnTurnEnd()
        {
        }

        private IEnumerator WinSequenceRoutine()
        {
            // Setting m_isWon first makes CanShoot false at once.
            m_isWon = true;
            InputEnabled = false;
            WinEventStart?.Invoke();
            // This is set before the bonus runs, so a tap during the bonus already counts as a
            // skip, and the wait below then ends at once.
            m_inWinSequence = true;
            yield return StartCoroutine(WinBonusRoutine());
            // With the default 1 second, the loop yields frame by frame until Time.time passes the
            // end time or a skip arrives.
            for (float end = Time.time + m_winSequenceSeconds; Time.time < end && !isWinSequenceSkipped;)
            {
                yield return null;
            }
            m_inWinSequence = false;
            if (isWinSequenceSkipped)
            {
                WinSequenceSkippedEvent?.Invoke();
            }
            // Raised whether the sequence was skipped or not.
            GameWonEvent?.Invoke();
        }

        /// <summary>What the bubbles left over give once the level is won.</summary>
        protected virtual IEnumerator WinBonusRoutine()
        {
            yield break;
        }

        protected virtual void Update()
        {
            if (m_inWinSequence && Input.GetMouseButtonDown(0))
            {
                isWinSequenceSkipped = true;
            }
        }

        /// <summary>More bubbles after the level was lost, and play goes on.</summary>
        public void SecondChance()
        {
            // Adds the bubbles and opens a new turn.
            m_bubbleQueue.AddBubbles(m_secondChanceBubbles);
            StartTurn();
        }

        public bool IsGameWon()
        {
            return m_isWon;
        }

        public void Pause()
        {
            // Only CanShoot reads this; coroutines that are running keep going.
            m_isPaused = true;
        }

        public void Resume()
        {
            m_isPaused = false;
        }

        public void Finish()
        {
            m_isFinished = true;
            // Stopping coroutines here means a turn or win sequence under way raises no more
            // outcome events.
            StopAllCoroutines();
            InputEnabled = false;
        }
    }
}
