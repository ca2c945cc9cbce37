/*
 * Shows the creature discoveries the player has unlocked, as a front page followed by list pages.
 * Awake collects the database indices of unlocked creatures, fills this page's frames and shows
 * Next only when more remain. Page 0 is this page. Odd page numbers go to DiscoveryListOne and
 * even ones to DiscoveryListTwo, so the two list objects take turns, and the one not shown is
 * closed. ShowSketch opens a detail dialog for a position in the unlocked list. ShareScreenshot
 * captures the screen, saves it as a PNG in the temporary cache and hands it to the native share
 * sheet.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evo.FieldGuide
{
	public class FieldGuideDiscoveries : FieldGuidePages
	{
		public List<GameObject> DiscoveriesFrames = new List<GameObject>();
		public List<Image> DiscoveryTitles = new List<Image>();
		public List<Image> DiscoverySketches = new List<Image>();
		public Button NextButton;
		public GameObject DialogContainer;
		public Image DialogTitle;
		public Image DialogSketch;
		public TextMeshProUGUI DialogCommission;
		public Button DialogShare;
		public CreatureCreatorManager CreatureManager;
#pragma warning restore

		private CreatureCreatorDatabase _creatureDatabase;
		/// <summary>
		/// Page number last opened through OnPageOpen, where 0 is this front page.
		/// </summary>
		private int _currentPage;

		const string CREATURE_COMMISIONED = "CreatureCreator_CommisionedBy";

		public List<int> UnlockedSpecies { get { return _unlockedSpecies; } }

		/// <summary>
		/// Database indices of unlocked creatures, in database order. The list pages read it
		/// through UnlockedSpecies, and ShowSketch indexes into it by position.
		/// </summary>
		private List<int> _unlockedSpecies = new List<int>();

		private void Awake()
		{
			_creatureDatabase = PlatformManager.Instance.GetCreatureCreatorDatabase();

			// Runs once in Awake, so species unlocked later are not added while this component
			// lives.
			for (int i = 0; i < _creatureDatabase.CreatureCount; i++)
			{
				if (_creatureDatabase.CreatureCreatorData[i].IsUnlocked) { _unlockedSpecies.Add(i); }
			}

			// Frames past the number of unlocked species are hidden. With 2 frames and 1 unlocked
			// species, frame 1 is hidden. The list pages start at position 2, so this page needs
			// exactly 2 frames or entries get skipped or repeated.
			for (int i = 0; i < DiscoveriesFrames.Count; i++)
			{
				if (i < _unlockedSpecies.Count)
				{
					DiscoveriesFrames[i].SetActive(true);
					DiscoveryTitles[i].sprite = CreatureManager.GetCreatureCreatorHeader(_unlockedSpecies[i]);
					DiscoverySketches[i].sprite = CreatureManager.GetCreatureCreatorImage(_unlockedSpecies[i]);
				}
				else
				{
					DiscoveriesFrames[i].SetActive(false);
				}
			}

			// Next appears only when some unlocked species don't fit here. With 2 frames and 3
			// unlocked it shows, and with 2 unlocked it does not.
			NextButton.gameObject.SetActive(DiscoveriesFrames.Count < _unlockedSpecies.Count);
		}

		/// <summary>
		/// Routes by page parity. For example, page 3 opens DiscoveryListOne and closes
		/// DiscoveryListTwo, page 4 does the reverse, and page 0 closes both and keeps this page's
		/// own PageData.
		/// </summary>
		private void OnPageOpen(int nextPage)
		{
			FieldGuidePageData pageData = PageData;

			if (nextPage > 0 && nextPage % 2 == 1)
			{
				pageData = FieldGuideManager.DiscoveryListOne.PageData;
				FieldGuideManager.DiscoveryListTwo.OnPageClose();
				FieldGuideManager.DiscoveryListOne.OnPageOpen(nextPage);
			}
			else if (nextPage > 0 && nextPage % 2 == 0)
			{
				pageData = FieldGuideManager.DiscoveryListTwo.PageData;
				FieldGuideManager.DiscoveryListOne.OnPageClose();
				FieldGuideManager.DiscoveryListTwo.OnPageOpen(nextPage);
			}
			else
			{
				FieldGuideManager.DiscoveryListOne.OnPageClose();
				FieldGuideManager.DiscoveryListTwo.OnPageClose();
			}

			// The last argument is true when moving forward. It has to be computed before
			// _currentPage is overwritten on the next line.
			FieldGuideManager.ChangeMenu(FieldGuideManager.CurrentFieldGuidePage, pageData, nextPage > _currentPage);
			_currentPage = nextPage;
		}

		public void OnPageBack()
		{
			if (_currentPage > 0)
			{
				OnPageOpen(_currentPage - 1);
			}
		}

		public void OnPageForward()
		{
			OnPageOpen(_currentPage + 1);
		}

		public void OnFrontPageForward()
		{
			// Resetting to 0 first makes the move to page 1 count as forward, whatever page was
			// open before.
			_currentPage = 0;
			OnPageOpen(1);
		}

		/// <summary>
		/// index is a position in _unlockedSpecies, not a database index. The list pages add their
		/// start offset before calling this.
		/// </summary>
		public void ShowSketch(int index)
		{
			DialogContainer.gameObject.SetActive(true);
			DialogTitle.sprite = CreatureManager.GetCreatureCreatorHeader(_unlockedSpecies[index]);
			DialogSketch.sprite = CreatureManager.GetCreatureCreatorImage(_unlockedSpecies[index]);

			string commissioner = CreatureManager.GetCreatureCreatorCommissioner(_unlockedSpecies[index]);
			// When the commissioner string is empty, the commission line is hidden rather than
			// showing the label with nothing after it.
			if (commissioner == string.Empty)
			{
				DialogCommission.gameObject.SetActive(false);
			}
			else
			{
				DialogCommission.gameObject.SetActive(true);
				DialogCommission.text = LocalizationManager.GetTermTranslation(CREATURE_COMMISIONED) + " " + commissioner;
			}
		}

		public void SketchClose()
		{
			DialogContainer.gameObject.SetActive(false);
		}

		public void OnShareClick()
		{
			StartCoroutine(ShareScreenshot());
		}

		private IEnumerator ShareScreenshot()
		{
			// Waiting for the end of the frame lets ReadPixels read the finished rendered frame.
			yield return new WaitForEndOfFrame();

			// just create a unique filename based on date-time
			string filename = "share-" + System.DateTime.Now.ToString("MMddyyyy-HHmmss") + ".png";

			// capture the whole screen and save it to a file
			string screenshotPath = Path.Combine(Application.temporaryCachePath, filename);
			// An RGB24 texture the size of the screen, with no mipmaps, so the PNG has no alpha
			// channel.
			Texture2D ss = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			ss.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			ss.Apply();
			File.WriteAllBytes(screenshotPath, ss.EncodeToPNG());
			// The texture is destroyed once its PNG bytes are written, because only the file is
			// needed for sharing.
			Destroy(ss);

			// share
			NativeShare imageShare = new NativeShare();
			imageShare.AddFile(screenshotPath);
			imageShare.Share();
		}
	}
}
