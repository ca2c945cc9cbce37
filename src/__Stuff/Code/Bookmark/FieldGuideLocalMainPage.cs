/*
 * Main page of the local-play scroll. Quickplay and Campaign each raise a resume alert when a
 * saved game or saved sequence exists, and otherwise open the quickplay screen or load the
 * campaign map.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evo.FieldGuide
{
	public class FieldGuideLocalMainPage : FieldGuideScrollPage
	{
		private FieldGuideLocalScroll _parent;

		private void Awake()
		{
			elementGroup = GetComponent<CanvasGroup>();
		}

		private void Start()
		{
			// The cast uses as, so Parent must be a FieldGuideLocalScroll for OnQuickplayClick to
			// reach OpenQuickplay.
			_parent = Parent as FieldGuideLocalScroll;
		}

		public void OnQuickplayClick()
		{
			if (PlatformManager.Instance.HasSavedGame) { Parent.Manager.ResumeSingleAlert(); }
			else
			{
				_parent.OpenQuickplay();
			}
		}

		public void OnCampaignClick()
		{
			if (PlatformManager.Instance.HasSavedSequence) { Parent.Manager.ResumeSequenceAlert(); }
			else
			{
				PlatformManager.Instance.LoadCampaignMap();
			}
		}
	}
}
