using UnityEngine;

/// <summary>
/// Start and Update are empty, so this component adds nothing per frame.
/// </summary>
public class QuestStatus : MonoBehaviour
{
    void Start()
    {
        
    }
    
    void Update()
    {
        
    }
}
