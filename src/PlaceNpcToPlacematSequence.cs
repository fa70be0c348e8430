/*
 * StartSequence stores its references and starts TweenAnimToPlacemat on CoroutineRunner.Instance
 * rather than on this component. The coroutine finds the nearest vacant tile to the screen centre.
 * It then either grows, shrinks and slides the animation onto that tile, or flies it to a
 * collection tab and destroys it when the board already holds 30 or more. Afterwards it restores
 * scroll input, appends the entry to the model, publishes a quest event for decorations placed on
 * the board, clears references and raises SequenceDoneEvent.
 */
using System;
using System.Collections;
using DG.Tweening;
using QuameVio.Lannodex;
using UnityEngine;

/// <summary>
/// Moves a newly won mivilin or decoration onto the board, or into inventory when the board is full,
/// then adds it to the model.
/// </summary>
public class PlaceNpcToPlacematSequence : MonoBehaviour
{
	/// <summary>
	/// Raised once at the very end of the coroutine, after the model has been updated and Cleanup
	/// has run.
	/// </summary>
	public event Action SequenceDoneEvent;

	[SerializeField] private AudioClip m_placedClip;

	private PlacematViewModel m_placematViewModel;
	private BasePlaceableData m_npcData;
	private NpcType m_npcType;
	private CollectNpcAnimController m_npcAnimation;
	private CollectionPanesController m_collectionPanesController;
	private CollectionHudManager m_hud;
	private string m_locationId;
	/// <summary>
	/// Assigned only when a vacant tile is found; otherwise AddNpcToModel stores whatever value it
	/// already held.
	/// </summary>
	private int2 m_tilePosition;

	public void StartSequence(PlacematViewModel placematViewModel, CollectionPanesController collectionPanesController, CollectionHudManager hud, BasePlaceableData npcData, NpcType npcType, CollectNpcAnimController npcAnimation)
	{
		m_placematViewModel = placematViewModel;
		m_collectionPanesController = collectionPanesController;
		m_npcData = npcData;
		m_npcType = npcType;
		m_npcAnimation = npcAnimation;
		m_hud = hud;

		CoroutineRunner.Instance.StartCoroutine(TweenAnimToPlacemat());
	}

	/// <summary>
	/// Runs after AddNpcToModel, which still reads these fields; m_hud, m_locationId and
	/// m_tilePosition are not reset here.
	/// </summary>
	private void Cleanup()
	{
		m_placematViewModel = null;
		m_npcData = null;
		m_npcAnimation = null;
		m_collectionPanesController = null;
	}

	private IEnumerator TweenAnimToPlacemat()
	{
		float elapsedTime = 0;
		float totalTime = 1.25f;

		// Scroll input stays off for the whole animation and is switched back on after either
		// branch finishes.
		m_hud.ModifyScrollInput(false);

		Vector3 startPosition = m_npcAnimation.transform.position;
		Vector3 finalPosition = new Vector3(Screen.width / 2, Screen.height / 2, Camera.main.nearClipPlane);
		// The screen centre at the near clip plane, converted to world space; it remains the
		// target if no vacant tile exists.
		Vector3 endPosition = Camera.main.ScreenToWorldPoint(finalPosition);

		int2 centerTilePosition = m_placematViewModel.GetTilePosition(endPosition, m_npcData.tileSize);
		var blockedPositions = new System.Collections.Generic.HashSet<int2>();
		BasePlacematGrid.FillBlockedTilePositions(ref blockedPositions, m_placematViewModel.Model, null);

		// Searches outward from the centre tile for a free area of the item's tile size, skipping
		// blocked tiles; returns null when none fits.
		int2? tilePosition = BasePlacematGrid.GetNearestVacantTilePosition(centerTilePosition, m_npcData.tileSize, m_placematViewModel.GridSize, blockedPositions);

		if(tilePosition != null)
		{
			m_tilePosition = tilePosition.Value;
			endPosition = m_placematViewModel.GetWorldCenterPosition(tilePosition.Value, m_npcData.tileSize);
		}

		// Keeps the starting depth so the movement stays in one z plane.
		endPosition.z = startPosition.z;
		m_locationId = m_placematViewModel.LocationId;

		var npcsAlreadyOnGrid = m_placematViewModel.GetNpcsCountOnGrid();
		// Board cap: with 29 already placed, 29 + 1 = 30 passes and the item goes on the board;
		// with 30, 31 fails and it goes to inventory.
		if(npcsAlreadyOnGrid + 1 <= 30)
		{
			// Unparenting with worldPositionStays keeps it in place, and makes the localPosition
			// writes below equal to world positions.
			m_npcAnimation.transform.SetParent(null, true);
			m_npcAnimation.SetSortingLayer("Foreground");

			Vector3 startScale = m_npcAnimation.transform.localScale;
			Vector3 targetScale = Vector3.one * 0.153125f;
			// Peak scale is the start scale plus 0.153125 on each axis; the item then shrinks down
			// to exactly 0.153125.
			Vector3 maxScale = startScale + targetScale;

			while(elapsedTime < totalTime)
			{
				//Does emphasis by increasing the size of the mivilin or decoration
				//the number of easeOutQuad(0 - 1) is added to the start scale value, which causes it to look bigger.
				if(elapsedTime < ((1.0f / 3.0f) * totalTime)) 
				{
					// First third of 1.25 s (about 0.417 s) eases out to the peak; the remaining
					// 0.833 s eases in from the peak to the target scale.
					float fakeTime = totalTime * (1.0f / 3.0f);
					float emphasisTime = Interpolate.EaseOutQuad(0.0f, 1.0f, elapsedTime, fakeTime);
					m_npcAnimation.transform.localScale = Vector3.Lerp(startScale, maxScale, emphasisTime);
				}
				else
				{
					float fakeTime = totalTime * (2.0f / 3.0f);
					float time = elapsedTime - ((1.0f / 3.0f) * totalTime);
					float emphasisTime = Interpolate.EaseInQuad(0.0f, 1.0f, time, fakeTime);
					m_npcAnimation.transform.localScale = Vector3.Lerp(maxScale, targetScale, emphasisTime);
				}

				// Calcualte position and update
				float t = Interpolate.Linear(0.0f, 1.0f, elapsedTime, totalTime);
				Vector3 updatedPosition = Vector3.Lerp(startPosition, endPosition, t);
				m_npcAnimation.transform.localPosition = updatedPosition;

				elapsedTime += Time.deltaTime;
				yield return null;
			}

			AudioManager.instance.PlaySoundEffect(m_placedClip);
			m_npcAnimation.gameObject.SetLayerForChildren(0, true);
			m_npcAnimation.SetSortingLayer("Default");
		}
		else
		{
			// Lands 0.7 world units to the right of the tab matching the item's type.
			Vector3 offset = Vector3.right * 0.7f;
			Vector3 targetPosition;
			if(m_npcType == NpcType.MIVILIN)
				targetPosition = m_collectionPanesController.GetTransformOfLannodexTab().position;
			else
				targetPosition = m_collectionPanesController.GetTransformOfDecorationsTab().position;

			// The move lasts 1 s and the shrink to 0.01 only 0.8 s, so the item is tiny before
			// arriving; only the move tween is awaited.
			var customTween = m_npcAnimation.transform.DOMove(targetPosition + offset, 1.0f);
			m_npcAnimation.transform.DOScale(0.01f, 0.8f);

			customTween.easePeriod = 1.0f;
			customTween.easeOvershootOrAmplitude = 1.0f;

			// "INVENTORY" is stored as the location in the model and also suppresses the
			// decoration quest event below.
			m_locationId = "INVENTORY";
			yield return customTween.WaitForCompletion();
			Destroy(m_npcAnimation.gameObject);
		}

		m_hud.ModifyScrollInput(true);
		AddNpcToModel();
		// Only decorations that actually landed on the board publish the mover quest event.
		if(m_locationId !=  "INVENTORY" && (m_npcType==NpcType.DECORATION)){
			QuestEventBus.Publish(QuestsPublisherClasses.DecorationsMover, QuestsSubSections.Movement, m_npcData.id);
		}

		Cleanup();

		if(SequenceDoneEvent != null)
			SequenceDoneEvent();
	}

	private void AddNpcToModel()
	{
		NpcPlacematData[] npcs = m_placematViewModel.Model.Npcs;
		// Model.Npcs may be null, giving a one-slot array; otherwise the old entries are copied
		// and the new one is appended last.
		var newNpcs = new NpcPlacematData[npcs != null ? npcs.Length + 1 : 1];
		if(npcs != null)
			npcs.CopyTo(newNpcs, 0);

		string newNpcId = m_npcData.id;
		if(m_npcType == NpcType.DECORATION)
			newNpcId = m_npcData.id + Guid.NewGuid().ToString().Substring(0, 10);

		newNpcs[newNpcs.Length - 1] = new NpcPlacematData(newNpcId, m_npcData.id, m_locationId, m_tilePosition, false);
		// The view object is created before the model's array is replaced with the extended one.
		m_placematViewModel.CreateNpc(newNpcs[newNpcs.Length - 1], m_npcAnimation);

		m_placematViewModel.Model.Npcs = newNpcs;
	}
}
