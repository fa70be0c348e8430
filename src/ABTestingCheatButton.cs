/*
 * Unity component that can only be added beside a Button, and keeps a private field for that
 * Button.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Lannodex;

/// <summary>
/// Unity adds a Button when this component is added to an object that lacks one.
/// </summary>
[RequireComponent(typeof(Button))]
public class ABTestingCheatButton : MonoBehaviour
{
	//===============================================================================
	// Member Data
	//===============================================================================

	#pragma warning disable 0649

	private Button m_abTestingCheatButton;

	#pragma warning restore 0649

}
