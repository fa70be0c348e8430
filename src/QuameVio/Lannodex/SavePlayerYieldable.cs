using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Waits, in a coroutine, for a player record to be saved to the cloud save.
    /// </summary>
    public class SavePlayerYieldable : CustomYieldInstruction
    {
        private bool m_isDone;

        public SavePlayerYieldable(LannodexDynamoDB dynamo, LannodexPlayerData playerData)
        {
            dynamo.SavePlayer(playerData, wasSuccessful =>
            {
                isSuccessful = wasSuccessful;
                m_isDone = true;
            });
        }

        public bool isSuccessful { get; private set; }

        public override bool keepWaiting
        {
            get { return !m_isDone; }
        }
    }
}
