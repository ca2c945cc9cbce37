/*
 * One of two alternating list pages that follow the discoveries front page. Each time it opens, it
 * shows a window of the unlocked species kept by FieldGuideManager.DiscoveryManagerment, starting
 * after the entries on the front page. Back, Forward and sketch clicks are passed back to that
 * object, which holds the current page number and does the page switching.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Evo.FieldGuide
{
	public class FieldGuideDiscoveryList : FieldGuidePages
	{
		public List<GameObject> DiscoveriesFrames = new List<GameObject>();
		public List<Image> DiscoveryTitles = new List<Image>();
		public List<Image> DiscoverySketches = new List<Image>();
		public Button BackButton;
		public Button NextButton;
		public CreatureCreatorManager CreatureManager;

		private CreatureCreatorDatabase _creatureDatabase;
		private bool _isOpen;
		private int _startIndex;
		/// <summary>
		/// Number of discoveries shown on the front page, which the first list page skips.
		/// </summary>
		private const int FIRST_PAGE_DISCOVERIES = 2;

		private void Awake()
		{
			_creatureDatabase = PlatformManager.Instance.GetCreatureCreatorDatabase();
		}

		public void OnPageOpen(int pageIndex)
		{
			_isOpen = true;

			// Start position for this page. With 3 frames, page 1 starts at 2 and page 2 starts at
			// 5.
			_startIndex = FIRST_PAGE_DISCOVERIES + (pageIndex - 1) * DiscoveriesFrames.Count;

			for (int i = 0; i < DiscoveriesFrames.Count; i++)
			{
				if (_startIndex + i < FieldGuideManager.DiscoveryManagerment.UnlockedSpecies.Count)
				{
					DiscoveriesFrames[i].SetActive(true);
					DiscoveryTitles[i].sprite = CreatureManager.GetCreatureCreatorHeader(FieldGuideManager.DiscoveryManagerment.UnlockedSpecies[_startIndex + i]);
					DiscoverySketches[i].sprite = CreatureManager.GetCreatureCreatorImage(FieldGuideManager.DiscoveryManagerment.UnlockedSpecies[_startIndex + i]);
				}
				else
				{
					DiscoveriesFrames[i].SetActive(false);
				}
			}

			// Next shows only when the unlocked list goes past this page's window. With a start of
			// 2, 3 frames and 6 unlocked species, 5 < 6, so it shows.
			NextButton.gameObject.SetActive(_startIndex + DiscoveriesFrames.Count < FieldGuideManager.DiscoveryManagerment.UnlockedSpecies.Count);
		}

		public void OnPageClose()
		{
			_isOpen = false;
		}

		public void OnPageBack()
		{
			FieldGuideManager.DiscoveryManagerment.OnPageBack();
		}

		public void OnPageForward()
		{
			FieldGuideManager.DiscoveryManagerment.OnPageForward();
		}

		public void ShowSketch(int index)
		{
			// Turns a frame slot into a position in the unlocked list. With a start of 5, slot 1
			// becomes 6.
			FieldGuideManager.DiscoveryManagerment.ShowSketch(_startIndex + index);
		}
	}
}
