/*
 * Cheat component that fills the active challenge with fake scores. Each AddPlayers call starts a
 * chain: SetScore posts one random score under a freshly generated ID. The DynamoDB callback then
 * posts the next score, until the shared counter passes 202. A failed post ends the chain
 * silently, and the counter is kept so a later call resumes counting from there.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using QuameVio.Popups;
using QuameVio.Lannodex;
using QuameVio.IAPService;
using QuameVio;

public class AddPlayersInChallengeCheat : MonoBehaviour
{
    /// <summary>
    /// Counts posts made by this component; it is never reset, so only the first chain starting
    /// from zero posts 203 scores.
    /// </summary>
    private int totalplayer = 0;
    //=============================================================
    // static member data
    //=============================================================

    private static LannodexDynamoDB m_dynamoDB;


    public void AddPlayers()
    {
        SetScore();
    }
    private void SetScore()
    {
        totalplayer++;
        // Random.Range with ints excludes the upper bound, so scores fall in 500..4499.
        DynamoDB.SetChallengeScoreForPlayer(ActiveChallengeData.challengeData.ID, GetUniqueID(), string.Empty, string.Empty, UnityEngine.Random.Range(500, 4500), Callback);
    }
    private void Callback(bool wasSuccessful)
    {
        if (wasSuccessful)
        {
            // The counter is raised before each post, so after the 203rd post it reads 203 and the
            // chain stops.
            if (totalplayer>202)
            {                
                Debug.LogError("DONE");
            }
            else
            {
                SetScore();
            }
        }
    }
    public static string GetUniqueID()
    {
        System.Random rnd = new System.Random();
        // Example: Time.time 1.5 gives 1500000, written as hex "16E360", so the ID looks like
        // "-16E360-" followed by a hex random number below 1000000000.
        string uniqueid = "-" + String.Format("{0:X}", Convert.ToInt64(Time.time * 1000000)) + "-" + String.Format("{0:X}", rnd.Next(1000000000));
        Debug.Log("Generated Unique ID: " + uniqueid);
        return uniqueid;
    }
    //=============================================================
    // private properties
    //=============================================================

    private static LannodexDynamoDB DynamoDB
    {
        get
        {
            // The lookup is cached statically, and it is retried on every access while no
            // LannodexDynamoDB exists in the scene.
            if (m_dynamoDB == null)
            {
                m_dynamoDB = UnityEngine.Object.FindObjectOfType<LannodexDynamoDB>();
            }

            return m_dynamoDB;
        }
    }

}
