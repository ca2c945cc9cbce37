using TMPro;
using UIWidgets;
using UnityEngine;

namespace EvoNews
{
	/// <summary>
	/// Announcement component.
	/// </summary>
	public class EvoNewsAnnouncement : ComponentPool<EvoNewsAnnouncement>, IEvoNewsLineComponent
	{
		///<summary>
		/// Reference to Title Text object
		///</summary>
		public TextMeshProUGUI TitleText;

        ///<summary>
        /// Reference to the parent news view
        ///</summary>
        public EvoNewsView Parent;

		/// <summary>
		/// Assigned in SetData. The click handlers expect SetData to have run first.
		/// </summary>
		private EvoNewsLine _currentItem;

		//Alpha values for read and new items
		private const byte READ_ALPHA = 153;
		/// <summary>
		/// Read items are drawn at 153 of 255 alpha, about 60% opacity. New items are fully opaque.
		/// </summary>
		private const byte NEW_ALPHA = 255;

		#region IEvoNewsLineComponent
		public IEvoNewsLineComponent IInstance(Transform parent)
		{
			return Instance(parent);
		}

		public void SetData(EvoNewsLine item)
		{
			_currentItem = item;
			TitleText.text = item.Title;
			TitleText.fontStyle = item.Read ? FontStyles.Normal : FontStyles.Bold;
			// The colour is rebuilt with the same RGB, so only the alpha reflects read state.
			TitleText.faceColor = new Color32(TitleText.faceColor.r, TitleText.faceColor.g, TitleText.faceColor.b,
				item.Read ? READ_ALPHA : NEW_ALPHA);
		}

		void IEvoNewsLineComponent.Free(Transform parent)
		{
			Free(parent);
		}
		#endregion

		/// <summary> React to select on the entry. </summary>
		public void OnSelectClick()
		{
			// Clicking an item that is already selected does nothing. Otherwise the others are
			// cleared so at most one visible line is selected. Resize then lets heights change.
			if (!_currentItem.Selected)
			{
				Parent.ClearSelected();
				_currentItem.Selected = true;
				_currentItem.Read = true;
				Parent.Resize();
			}
		}

		/// <summary> React to select on the read text.</summary>
		public void OnReadClick()
		{
			// For the selected item this is ignored. Others are marked read without being
			// selected.
			if (!_currentItem.Selected)
			{
				_currentItem.Read = true;
				Parent.Resize();
			}
		}
	}
}
