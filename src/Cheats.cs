using UnityEngine;

using QuameVio;
using QuameVio.ServerService;
using QuameVio.Lannodex;
using QuameVio.Popups;
using QuameVio.Photos;
using QuameVio.Boosters;
using QuameVio.IAPService;

using LeftExe.Logs;

using ServerService;
using SimpleJSON;

/// <summary>
/// Declares no members; only the component type is provided.
/// </summary>
public class Cheats : MonoBehaviour
{

}
