/*
 * Lists lannodex entries as a scrollable grid of npc item views. When an entry was recently
 * unlocked and badging is on, it scrolls to that entry and plays its unlock sequence. Any refresh
 * destroys the existing views and starts SetDisplayRoutine, which shows the pane, rebinds the info
 * button, builds one view per entry in sorted order, then centers. Scrolling stays off while the
 * unlock sequence plays and is re-enabled 0.8 seconds later. HidePane makes the pane transparent
 * and removes the views and the info listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class LannodexPaneView : BaseView<ILannodexPaneViewModel>
	{
		[SerializeField]
		private CanvasGroup m_actualLannodexPaneCG;

		[SerializeField]
		private RectTransform m_gridParent;

		[SerializeField]
		private ScrollRect scrollRect;

		[SerializeField]
		private ContentSizeFitter m_contentSizeFitter;

        [SerializeField]
		private Button m_infoButton;

		[SerializeField]
		private NpcItemView m_npcItemView;

		private List<NpcItemView> mivilinItems;
		/// <summary>
		/// Set while views are built and read by CenterOnLastUnlocked, which clears it so a later
		/// build centers only on a view it found itself.
		/// </summary>
		private NpcItemView m_lastRecentlyUnlockedMivilin;

        private void Start()
		{
			gameObject.SetActive(false);
		}

		public void HidePane()
		{

			m_actualLannodexPaneCG.alpha = 0f;
			RemoveAllLannodex();

			if (m_infoButton)
			{
				m_infoButton.onClick.RemoveListener(ViewModel.InfoButtonClicked);
			}

		}

		private void RemoveAllLannodex () {

			// Stops every coroutine on this view first, so an earlier build cannot keep adding
			// views or centering after its views are destroyed.
			StopAllCoroutines();

			if (mivilinItems != null && mivilinItems.Count > 0)
			{
				for (int i = 0; i < mivilinItems.Count; i++)
				{
					Destroy(mivilinItems[i].gameObject);
				}

				mivilinItems.Clear();
			}

		}

		private IEnumerator SetDisplayRoutine()
		{

			if (m_infoButton)
			{
				// Removing before adding keeps exactly one listener however many refreshes run.
				m_infoButton.onClick.RemoveListener(ViewModel.InfoButtonClicked);
				m_infoButton.onClick.AddListener(ViewModel.InfoButtonClicked);
			}

			m_actualLannodexPaneCG.alpha = 1f;

			yield return StartCoroutine(CreateMivilinViews());

			StartCoroutine(CenterOnLastUnlocked());

		}

		//sort that puts locked lannodex at the bottom
		private List<LannodexPaneViewModel.LannodexItemData> GetSortedLannodexList(List<LannodexPaneViewModel.LannodexItemData> unsortedList)
		{
			List<LannodexPaneViewModel.LannodexItemData> sortedList = new List<LannodexPaneViewModel.LannodexItemData>(unsortedList);
			sortedList.Sort(new LannodexSorter());
			return sortedList;
		}

		private class LannodexSorter : IComparer<LannodexPaneViewModel.LannodexItemData>
		{
			/// <summary>
			/// Nulls sort after non-null items, locked after unlocked, and ties are broken by the
			/// localized names compared with string.Compare; for example, an unlocked "B" comes
			/// before a locked "A".
			/// </summary>
			public int Compare (LannodexPaneViewModel.LannodexItemData x, LannodexPaneViewModel.LannodexItemData y)
			{
				if (x == null && y == null) {
					return 0;
				}
				if (x != null && y == null) {
					return -1;
				} else if (x == null) {
					return 1;
				}

				bool xIsUnlocked = x.isUnlocked;
				bool yIsUnlocked = y.isUnlocked;

				if (xIsUnlocked != yIsUnlocked) {
					return (xIsUnlocked == false ? 1 : -1);
				}

				string xStr = Frameworks.Localization.Localization.GetText (x.mivilinData.nameLocalizationId);
				string yStr = Frameworks.Localization.Localization.GetText (y.mivilinData.nameLocalizationId);
				return string.Compare(xStr, yStr);
			}
		}

		private IEnumerator CreateMivilinViews()
		{

			mivilinItems = new List<NpcItemView>();

			List<LannodexPaneViewModel.LannodexItemData> sortedLannodexList = GetSortedLannodexList (ViewModel.LannodexList);

			for (int i = 0; i < sortedLannodexList.Count; i++)
			{

				LannodexPaneViewModel.LannodexItemData item = sortedLannodexList [i];

				NpcItemView view = Instantiate(m_npcItemView, Vector3.zero, Quaternion.identity, m_gridParent);
				view.transform.localPosition = Vector3.zero;

				// Each view gets a delegate that passes its click position and npc id to the view
				// model's PlaceMivilin.
				Action<Vector3, string> onItemClickedAction = delegate (Vector3 position, string npcId) {

					ViewModel.PlaceMivilin(position, npcId);

				};

				bool recentlyUnlocked = false;
				if (item.isUnlocked) {
					// Only an unlocked entry can count as recently unlocked; it is chosen for
					// centering only when the view model also asks for a badge.
					recentlyUnlocked = ViewModel.RecentlyUnlockedMivilinId == item.mivilinId;
					if (recentlyUnlocked && ViewModel.ShouldBadge)
					{
						m_lastRecentlyUnlockedMivilin = view;
					}
				}

				NpcItemViewModel viewModel = new NpcItemViewModel(item.mivilinData, NpcType.MIVILIN, 0, item.isStored,
						item.isUnlocked, false, recentlyUnlocked, item.isSeenByPlayer,
						onItemClickedAction, null);

				view.ViewModel = viewModel;

				mivilinItems.Add(view);

				if (m_contentSizeFitter)
				{
					// Disabling and re-enabling the fitter marks the layout for rebuild, so the
					// content size follows each view as it is added.
					m_contentSizeFitter.enabled = false;
					m_contentSizeFitter.enabled = true;
				}

			}

			// SetDisplayRoutine waits on this routine, so this one-frame yield delays centering
			// until a frame after the views are created.
			yield return null;

		}

		private IEnumerator CenterOnLastUnlocked() {

			if (m_lastRecentlyUnlockedMivilin != null) {

				CenterOnItem(m_lastRecentlyUnlockedMivilin.transform);

				// Each end-of-frame wait lets the current frame finish before scrolling is locked
				// and before the unlock sequence starts.
				yield return new WaitForEndOfFrame();

				DeactivateScrollView();

				yield return new WaitForEndOfFrame();

				m_lastRecentlyUnlockedMivilin.ShowUnlockSequence();

				StartCoroutine(DelayScrollActivation());

			} else {

				// Without a recently unlocked view, scrolling is enabled right away.
				ActiveScrollView();

			}

			m_lastRecentlyUnlockedMivilin = null;
		}

		private IEnumerator DelayScrollActivation() {

			yield return new WaitForSeconds (0.8f);

			if (scrollRect != null) {
				scrollRect.vertical = true;
			}

		}

		private void ActiveScrollView() {

			if (scrollRect != null) {
				scrollRect.vertical = true;
			}

		}

		private void DeactivateScrollView() {

			if (scrollRect != null) {
				scrollRect.vertical = false;
			}

		}

		/// <summary>
		/// First moves the content so the target sits at world y 0, then clamps so no gap shows.
		/// For example, if the content's bottom lands at -100 in viewport space while the
		/// viewport's bottom is at -300, the content moves down 200 so the two bottoms meet.
		/// </summary>
		private void CenterOnItem(Transform target)
		{

			var offsetY = -target.position.y;

			scrollRect.content.position += Vector3.up * offsetY;

			var viewport = scrollRect.GetComponent<RectTransform>();
			var viewportLocalBounds = new Bounds(viewport.rect.center, viewport.rect.size);

			// Start at opposite extremes so the first corner sets both the minimum and the
			// maximum.
			var contentMinPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			var contentMaxPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			var worldToViewportMat = viewport.worldToLocalMatrix;

			var contentCorners = new Vector3[4];
			scrollRect.content.GetWorldCorners(contentCorners);

			for (int i = 0; i < 4; i++)
			{
				// Converts the content's world corners into viewport space so the bounds can be
				// compared with the viewport rect.
				var nextPos = worldToViewportMat.MultiplyPoint3x4(contentCorners[i]);
				contentMinPos = Vector3.Min(nextPos, contentMinPos);
				contentMaxPos = Vector3.Max(nextPos, contentMaxPos);
			}

			var contentBounds = new Bounds(contentMinPos, Vector3.zero);
			contentBounds.Encapsulate(contentMaxPos);

			if (contentBounds.min.y > viewportLocalBounds.min.y)
			{
				var offset = contentBounds.min.y - viewportLocalBounds.min.y;
				scrollRect.content.anchoredPosition -= Vector2.up * offset;
			}
			else if (contentBounds.max.y < viewportLocalBounds.max.y)
			{
				var offset = viewportLocalBounds.max.y - contentBounds.max.y;
				scrollRect.content.anchoredPosition += Vector2.up * offset;
			}
		}

		protected override void RefreshView()
		{
			// The views of the last build are removed first, so a rebuild does not add to them.
			RemoveAllLannodex();
			StartCoroutine(SetDisplayRoutine());
		}

		protected override void RefreshProperty(string key)
		{
			// Any property change rebuilds the whole grid.
			RefreshView();
		}
	}
}
