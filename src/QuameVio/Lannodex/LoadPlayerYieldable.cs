/*
 * Lets a coroutine yield on a cloud player load. The constructor starts LoadPlayerById, and its
 * callback stores the outcome and sets the flag that keepWaiting reads, so the coroutine resumes
 * only after the callback has run.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Waits, in a coroutine, for a player record to load from the cloud save.
    /// </summary>
    public class LoadPlayerYieldable : CustomYieldInstruction
    {
        private bool m_isDone;

        public LoadPlayerYieldable(LannodexDynamoDB dynamo, string playerId) : this(dynamo, playerId, false)
        {
        }

        public LoadPlayerYieldable(LannodexDynamoDB dynamo, string playerId, bool isFacebookId)
        {
            // The callback's corrupted flag is not kept. Callers see only success, not-found and
            // the data.
            dynamo.LoadPlayerById((wasSuccessful, wasNotFound, wasCorrupted, data) =>
            {
                isSuccessful = wasSuccessful;
                notFound = wasNotFound;
                playerData = data;
                // Set after the results are stored, so a coroutine that resumes on it finds them
                // filled in.
                m_isDone = true;
            }, playerId, isFacebookId, true);
        }

        public bool isSuccessful { get; private set; }

        public bool notFound { get; private set; }

        public LannodexPlayerData playerData { get; private set; }

        public override bool keepWaiting
        {
            get { return !m_isDone; }
        }
    }
}
