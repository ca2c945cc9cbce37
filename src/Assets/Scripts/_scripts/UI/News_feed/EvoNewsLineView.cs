using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace EvoNews
{
	/// <summary>
	/// Evo News line view.
	/// </summary>
	public class EvoNewsLineView : ListViewItem, IViewData<EvoNewsLine>
	{
		///<summary>
		/// Active component attached to View
		///</summary>
		public IEvoNewsLineComponent CurrentComponent;

		/// <summary>
		/// The type of the component currently attached. SetData compares against it to decide
		/// whether that component can be reused.
		/// </summary>
		private EvoNewsLineType _lineType;

		#region Announcement Components
		/// <summary> Announcement component. </summary>
		[SerializeField]
		protected EvoNewsAnnouncement AnnounceTemplate;
		#endregion

		#region Graphics
		/// <summary> Gets the foreground components. </summary>
		public override Graphic[] GraphicsForeground
		{
			get
			{
				// Empty arrays leave the base item no graphics to recolour on highlight or select.
				return new Graphic[0];
			}
		}

		/// <summary> Gets the background components. </summary>
		public override Graphic[] GraphicsBackground
		{
			get
			{
				return new Graphic[0];
			}
		}
		#endregion

		/// <inheritdoc/>
		protected override void Awake()
		{
			base.Awake();

			// The template stays hidden, so only instances taken from its pool are visible.
			AnnounceTemplate.gameObject.SetActive(false);
		}

		/// <summary> Updates Line View based on the data from Line.</summary>
		/// <param name="item">Item.</param>
		public void SetData(EvoNewsLine item)
		{
			//Recycling and placing into view
			if (CurrentComponent == null || item.LineType != _lineType)
			{
				// The old component is released before a new one is taken, so a view holds at most
				// one component.
				MovedToCache();
				_lineType = item.LineType; //Keep track of type

				switch (_lineType)
				{
				case EvoNewsLineType.Announcement:
					CurrentComponent = AnnounceTemplate.IInstance(transform);
					break;
				// Async lines get no component. CurrentComponent stays null and their data is not
				// shown.
				case EvoNewsLineType.Async:
					break;
				}
			}

			//pass change along
			if (CurrentComponent != null)
			{
				CurrentComponent.SetData(item);
			}
		}

		/// <summary>
		/// Move to cache.
		/// </summary>
		public override void MovedToCache()
		{
			if (CurrentComponent != null)
			{
                // Freed instances go back under the template's parent rather than this view's
                // transform.
                CurrentComponent.Free(AnnounceTemplate.transform.parent.transform);
				CurrentComponent = null;
			}
		}
	}
}
