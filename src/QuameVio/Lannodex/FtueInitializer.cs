/*
 * Applies an Ftue to a tutorial panel. Inspector lists of named text localizers, placement anchors
 * and images are turned into name-keyed dictionaries once. Initialize then routes each target/data
 * pair to its element: it sets a localization id, instantiates a Resources prefab under an anchor,
 * or loads a sprite from Resources. OnDisable undoes all of it by resetting texts to "MISSING",
 * destroying spawned children, restoring default sprites and hiding the scrim. That leaves the
 * panel clean for the next Initialize.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{

	public class FtueInitializer : MonoBehaviour
	{
		/* Data */
		[System.Serializable]
		public class FITextElement
		{
			public string name;
			public UITextLocalizer localizer;
		}

		[System.Serializable]
		public class FIPlacement
		{
			public string name;
			public RectTransform transform;
		}

		[System.Serializable]
		public class FIImage
		{
			public string name;
			public Image image;
			public Sprite defaultImage;
		}
	
		/* State */
		[SerializeField]
		private List<FITextElement> m_textList;

		[SerializeField]
		private List<FIPlacement> m_placementList;

		[SerializeField]
		private List<FIImage> m_imageList;

		[SerializeField]
		private Image m_scrim;


		private Dictionary<string, UITextLocalizer> m_texts;
		private Dictionary<string, RectTransform> m_placements;
		private Dictionary<string, Image> m_images;
		private Dictionary<string, Sprite> m_imageDefaults;

		/// <summary>
		/// AssignReferences if not yet done.
		/// </summary>
		private bool m_referencesAssigned;

        /* MonoBehaviour Overrides */
        private void Awake() {
			AssignReferences();
		}


		private void AssignReferences()
		{
			// Initialize calls this too, so it can run before Awake; the flag makes any later call
			// do nothing.
			if (m_referencesAssigned) 
				return;
			
			m_referencesAssigned = true;
			/* Create Dictionaries */
			m_texts = new Dictionary<string, UITextLocalizer>(m_textList.Count);
			m_placements = new Dictionary<string, RectTransform>(m_placementList.Count);
			m_images = new Dictionary<string, Image>(m_imageList.Count);
			m_imageDefaults = new Dictionary<string, Sprite>(m_imageList.Count);

			/* Push elements into dictionaries */
			foreach(FITextElement element in m_textList)
			{
				// Dictionary.Add throws on a repeated name, so names must be unique within each
				// list.
				m_texts.Add(element.name, element.localizer);
			}

			foreach (FIPlacement placement in m_placementList)
			{
				m_placements.Add(placement.name, placement.transform);
			}

			foreach (FIImage image in m_imageList)
			{
				m_images.Add(image.name, image.image);
				// Defaults are stored under the same key as the image, so ResetImages can always
				// find one.
				m_imageDefaults.Add(image.name, image.defaultImage);
			}

			// Elements start from the reset state before any Ftue is applied.
			ResetTexts();
			ResetImages();
			m_scrim.gameObject.SetActive(false);
		}

		private void OnDisable()
		{
			ResetTexts();
			DestroyPlacementObjects();
			ResetImages();
			m_scrim.gameObject.SetActive(false);
		}


		public void Initialize(Ftue data)
		{
			AssignReferences();

			// References are still assigned on null, leaving the panel in its reset state.
			if (data == null)
				return; // Do not initialize, but do not fail.

			// Then get what needs initialisation and init it.
			foreach (Ftue.FtueTuple pair in data.textKeys)
			{
				Init(pair, m_texts, InitText);
			}

			foreach (Ftue.FtueTuple pair in data.placements)
			{
				Init(pair, m_placements, InitPlacement);
			}

			foreach (Ftue.FtueTuple pair in data.images)
			{
				Init(pair, m_images, InitImage);
			}

			if (data.showScrim)
				m_scrim.gameObject.SetActive(true);
		}



		/// <summary>
		/// An unknown target only logs an error; the remaining pairs are still applied.
		/// </summary>
		private void Init<T>(Ftue.FtueTuple pair, Dictionary<string, T>dictionary, System.Action<T, string> handler)
		{
			if (dictionary.TryGetValue(pair.target, out T target))
			{
				handler(target, pair.data);
			}
			else
			{
				
                LogIt.Error("FtueInitializer", $"Cannot find target: {pair.target}");
			}
		}


		private void InitText(UITextLocalizer localizer, string id)
		{
			localizer.id = id;
		}

		private void InitPlacement(RectTransform rTransform, string data)
		{
			var objToSpawn = Resources.Load<GameObject>(data);
			if (objToSpawn == null)
			{
                LogIt.Error("FtueInitializer", $"Cannot load \"{data}\" from resources."); 
				return;
			}

			var newObj = GameObject.Instantiate(objToSpawn);
			// After parenting, zero local position and unit scale snap the spawned object onto the
			// anchor.
			newObj.transform.SetParent(rTransform);
			newObj.transform.localPosition = Vector3.zero;
			newObj.transform.localScale = new Vector3(1,1,1);
		}

		private void InitImage(Image image, string data)
		{
			// If loading fails, the image keeps its current sprite.
			var imgToSpawn = Resources.Load<Sprite>(data);
			if (imgToSpawn == null)
			{
                LogIt.Error("FtueInitializer", $"Cannot load \"{data}\" from resources.");
				return;
			}

			image.sprite = imgToSpawn;
		}


		/* Reset States */
		/// <summary>
		/// Reset all texts to missing
		/// </summary>
		private void ResetTexts()
		{
			if (m_texts != null)
				foreach (var pair in m_texts)
				{
					pair.Value.id = "MISSING";
				}
		}

		private void DestroyPlacementObjects()
		{
			if (m_placements == null)
				return;

			foreach (var pair in m_placements)
			{
				var placement = pair.Value;

				// Copy List (so turning off will not silently remove part of the destroy list!)
				var childs = new List<Transform>(placement.childCount);
				foreach (Transform child in placement)
				{
					childs.Add(child);
				}

				// Destroy all.
				for (int i = 0; i < childs.Count; i++)
				{
					// Destroy is deferred to the end of the frame, so the children are still
					// present while this loop runs.
					Destroy(childs[i].gameObject);
				}

			}
		}


		/// <summary>
		/// Reset all images
		/// </summary>
		private void ResetImages()
		{
			if(m_images != null)
				foreach (var pair in m_images)
				{
					pair.Value.sprite = m_imageDefaults[pair.Key];
				}
		}

	}
}
