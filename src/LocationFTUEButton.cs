/*
 * Handles a tap that switches the collection to the serialized location: it closes all popups,
 * makes that location current, adds it to the seen list once, then sends the background-change
 * event to the collection controller's state machine.
 */
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;

public class LocationFTUEButton : MonoBehaviour {

	#region inspector fields
	[SerializeField] private string m_locationID;
	#endregion

	#region constants
	const string EventName = "LocationBackgroundChange";
	#endregion

	public void OnClick() {
		NewPopupService.Instance.CloseAllPopups();
		LannodexSaveService.Instance.playerData.CurrentCollectionLocationId = m_locationID;
		if(!LannodexSaveService.Instance.playerData.locationsSeenInventory.Contains(m_locationID))
		{
			LannodexSaveService.Instance.playerData.locationsSeenInventory.Add(m_locationID);
		}
		// The controller is looked up by object name on every click; without an object named
		// CollectionController, GetComponent is called on null and throws.
		GameObject.Find ("CollectionController").GetComponent<PlayMakerFSM> ().SendEvent (EventName);
	}
}
