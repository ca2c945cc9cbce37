/*
 * Scroll that holds the local main page and the quickplay screen, with one of them visible at a
 * time. Each Open method returns early when its page is already visible and closes the other page
 * first. Start and OnOpenTween put the main page back in front.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evo.FieldGuide
{
	public class FieldGuideLocalScroll : FieldGuideScroll
	{
		public FieldGuideLocalMainPage MainPage;
		public FieldGuideQuickPlay QuickplayScreen;

		private void Start()
		{
			MainPage.SetPageVisible(true);
			QuickplayScreen.SetPageVisible(false);
		}

		public void BackClick()
		{
			Manager.CloseLocalScroll();
		}

		public void OpenMain()
		{
			// The early return keeps OpenPage from running again on a page that is already
			// showing.
			if (MainPage.Visible) { return; }

			if (QuickplayScreen.Visible) { QuickplayScreen.ClosePage(); }
			MainPage.OpenPage();
		}

		public void OpenQuickplay()
		{
			if (QuickplayScreen.Visible) { return; }

			if (MainPage.Visible) { MainPage.ClosePage(); }
			QuickplayScreen.OpenPage();
		}

		/// <summary>
		/// Each time the scroll opens, it resets straight to the main page with SetPageVisible
		/// instead of the OpenPage and ClosePage calls.
		/// </summary>
		public override void OnOpenTween()
		{
			MainPage.SetPageVisible(true);
			QuickplayScreen.SetPageVisible(false);
		}
	}
}
