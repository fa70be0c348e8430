/*
 * Empty MonoBehaviour that can be attached to a scene object; it declares no members.
 */
using UnityEngine;

using QuameVio;
using QuameVio.ServerService;
using QuameVio.Lannodex;
using QuameVio.Popups;



public class Cheats : MonoBehaviour
{

}
