/*
 * Debug lookup panel that reads an id typed into the input field and asks the shared
 * LannodexDynamoDB instance to load that player. It then writes either the player's dump or a
 * failure message to the output text. The two lookup methods differ only in the first boolean
 * passed to LoadPlayerById.
 */
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class DynamoLookupPresenter : MonoBehaviour
{
    [SerializeField] private InputField m_idInputField;
    [SerializeField] private Text m_outputText;

    private LannodexDynamoDB m_dynamoDb
    {
        get { return LannodexDynamoDB.Instance; }
    }

    public void LookupViaPlayerId()
    {
        var playerId = m_idInputField.text;
        m_dynamoDb.LoadPlayerById(DynamoCallback, playerId, false, true);
    }

    public void LookupViaFacebookId()
    {
        var fbId = m_idInputField.text;
        m_dynamoDb.LoadPlayerById(DynamoCallback, fbId, true, true);
    }

    /// <summary>
    /// Only wasSuccessful is checked; notFound and wasCorrupted are ignored, so every failure shows
    /// the same message.
    /// </summary>
    void DynamoCallback(bool wasSuccessful, bool notFound, bool wasCorrupted, LannodexPlayerData playerData)
    {
        if (wasSuccessful)
        {
            m_outputText.text = playerData.Dump();
        }
        else
        {
            m_outputText.text = "Not successful.";
        }
    }
}
