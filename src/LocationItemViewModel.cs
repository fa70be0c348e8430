/*
 * Adapts one collection location for display. The constructor copies the location's name key,
 * thumbnail, unlock level, lock state and current-location state into change-notifying properties,
 * while the seen flags are read live from the saved player data. GoToLocation is the click path:
 * it throttles rapid clicks and raises LocationClickedEvent. For a location other than the current
 * one, it also closes popups, makes the location current, marks it seen, saves, and sends the
 * background-change event to the state machine passed in.
 */
using System;
using QuameVio.Popups;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using QuameVio.Windowing;
using UnityEngine;

public class LocationItemViewModel : BaseViewModel, ILocationItemViewModel
{
	private string m_locationNameLocalizationId;

	private bool m_locationIsLocked;
	private bool m_isCurrentLocation;
	private string m_thumbnailFilename;

	public event Action LocationClickedEvent;
	private int m_unlockLevelNumber;
	private bool m_isComingSoonObject;

	private CollectionLocationData m_locationData;
	private readonly PlayMakerFSM m_collectionFsm;

	public LocationItemViewModel(CollectionLocationData locationData, PlayMakerFSM collectionFsm, bool isComingSoonObject)
	{
		m_locationData = locationData;
		m_collectionFsm = collectionFsm;

		LocationNameLocalizationId = m_locationData.NameLocalizationId;
		// Lock state is computed only here, against the player's data at construction time; the
		// private setter is not called again, so later progress does not update it.
		LocationIsLocked = !CollectionLocationDatabase.IsUnlocked(locationData, LannodexSaveService.Instance.playerData);
		IsCurrentLocation = GetIsCurrentLocation();
		ThumbnailFilename = m_locationData.ThumbnailFilename;
		UnlockLevelNumber = m_locationData.RequiredLevelNumber;
		m_isComingSoonObject = isComingSoonObject;
	}


	public string LocationNameLocalizationId
	{
		get
		{
			return m_locationNameLocalizationId;
		}
		private set
		{
			// Each setter goes through SetProperty with the property's name so that a bound view
			// is notified of the change.
			SetProperty(ref m_locationNameLocalizationId, value, "LocationNameLocalizationId");
		}
	}

	public bool LocationIsLocked
	{
		get
		{
			return m_locationIsLocked;
		}
		private set
		{				
			LogIt.Garth(this, "Setting LocationisLocked for " + m_locationData.Id + " to " + value);
			
			SetProperty(ref m_locationIsLocked, value, "LocationIsLocked");
		}
	}

	public bool IsCurrentLocation
	{
		get
		{
			return m_isCurrentLocation;
		}
		private set
		{
			SetProperty(ref m_isCurrentLocation, value, "IsCurrentLocation");
		}
	}

	public string ThumbnailFilename
	{
		get
		{
			return m_thumbnailFilename;
		}
		private set
		{
			SetProperty(ref m_thumbnailFilename, value, "ThumbnailFilename");
		}
	}

	public bool IsLocationSeen
	{
		get
		{
			return LannodexSaveService.Instance.playerData.locationsSeenInventory.Contains(m_locationData.Id);
		}
	}

	public bool IsLocationSeenFirstTime
	{
		get
		{
			return LannodexSaveService.Instance.playerData.locationsSeenFirstTimeInventory.Contains(m_locationData.Id);
		}
		// The assigned value is ignored: any assignment records the ID, and the contains check
		// keeps it from being added twice.
		set
		{
			if(!LannodexSaveService.Instance.playerData.locationsSeenFirstTimeInventory.Contains(m_locationData.Id))
			{
				LannodexSaveService.Instance.playerData.locationsSeenFirstTimeInventory.Add(m_locationData.Id);
			}
		}
	}

	public int UnlockLevelNumber
	{
		get
		{
			return m_unlockLevelNumber;
		}
		private set
		{
			SetProperty(ref m_unlockLevelNumber, value, "UnlockLevelNumber");
		}
	}

	/// <summary>
	/// Static, so it is shared by every item: a click on one location also blocks clicks on all
	/// other locations for the next 50 frames.
	/// </summary>
	private static int lastClickedFrame;
	const string EventName = "LocationBackgroundChange";

	public bool IsComingSoon
	{
		get
		{
			return m_isComingSoonObject;
		}
	}

	public void GoToLocation()
	{			
		// Example: after a click is accepted at frame 100, clicks through frame 149 return here
		// and a click at frame 150 passes. Because the field starts at 0, clicks during the first
		// 50 frames are ignored too.
		if(Time.frameCount < lastClickedFrame + 50)
		{
			LogIt.Log ("LocationItemViewModel","Clicking way too early.");
			return;
		}
		lastClickedFrame = Time.frameCount;
		
		// Listeners are raised even when the target is already the current location, because the
		// early return comes after this.
		if (LocationClickedEvent != null)
		{
			LocationClickedEvent();
		}

		if(LannodexSaveService.Instance.playerData.CurrentCollectionLocationId == m_locationData.Id)
		{
			return;
		}


		NewPopupService.Instance.CloseAllPopups();
		LannodexSaveService.Instance.Save(false);
		LannodexSaveService.Instance.playerData.CurrentCollectionLocationId = m_locationData.Id;
		//if the current location is not seen yet, add it to the inventory
		if(!(LannodexSaveService.Instance.playerData.locationsSeenInventory.Contains(m_locationData.Id)))
		{
			LannodexSaveService.Instance.playerData.locationsSeenInventory.Add(m_locationData.Id);
		}

		LannodexSaveService.Instance.Save(false);

		// The event is sent last, so the new current location and seen entry are already in player
		// data when the state machine receives it.
		m_collectionFsm.SendEvent (EventName);
	}
	private bool GetIsCurrentLocation()
	{
		// A missing service or player data, or an empty location ID, logs an error and yields
		// false instead of throwing.
		if(LannodexSaveService.Instance == null || LannodexSaveService.Instance.playerData == null)
		{
			LogIt.Error(this, "cannot find playerData");
			return false;
		}

		string locationId = m_locationData.Id;

		if(string.IsNullOrEmpty(locationId))
		{
			LogIt.Error(this, "missing locationId");
			return false;
		}

		string currentLocationId = LannodexSaveService.Instance.playerData.CurrentCollectionLocationId;

		return locationId == currentLocationId;
	}
}
