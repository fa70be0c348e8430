using UnityEngine;

/// <summary>
/// Empty component with no behavior.
/// </summary>
public class MissionProgress : MonoBehaviour
{
	// Use this for initialization
	private void Start()
	{
		
	}
	
	// Update is called once per frame
	private void Update()
	{
		
	}
}
