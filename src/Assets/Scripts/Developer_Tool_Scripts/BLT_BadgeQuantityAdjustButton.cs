using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BLT_BadgeQuantityAdjustButton : MonoBehaviour {

	public bool IncreaseQuantity;	// Does this button add or subtract badge quantity? Mark 'true' for 'add' and false for 'subtract'

	public int ContainerIndex;	// Index of proper container for button. Can be retrieved from BadgePreviewer

	public BLT_BadgePreviewer BadgePreviewer;	// Reference to BadgePreviewer script

	public Vector3 WidgetOffset;	// Modifiable offset value for position updates

	public BadgePositions ContainerData;	// Reference to container data at start

	void Start() {
		Button button = GetComponent<Button> ();
		button.onClick.AddListener(() => AdjustQuantity());	// Add listener to AdjustQuantity();
	}

	// Update is called once per frame
	void Update () {
		// Runs every frame, so ContainerData must be assigned before the first Update.
		transform.position = ContainerData.BadgeContainerWorldPos + WidgetOffset;	// Make sure that this button keeps track with its container
	}

	// No longer used; positioning is handled in Update
	public void PopulateButton() {
		
	}

	// Handles adjust quantity requests (both add and subtract)
	public void AdjustQuantity () {
		// The container is cleared and rebuilt on every press, even when the count is already at a
		// limit and does not change.
		BadgePreviewer.ClearContainer (ContainerIndex);	// Clear out everything in the container first

		BLT_BadgeGroupPreview GroupPreview = BadgePreviewer.BadgeGroups [ContainerIndex];

		if (IncreaseQuantity) {
			// The count stays within 0 to 5. A press at either end rebuilds the same number of
			// badges.
			if (GroupPreview.NumberOfBadges < 5) {
				GroupPreview.NumberOfBadges++;	// Just add one to the qty of badges
			}
		} else if (GroupPreview.NumberOfBadges > 0) {		// Subtract one but make sure it doesn't go below 0
			GroupPreview.NumberOfBadges--;
		}

		BadgePreviewer.CreateBadgesForContainer (ContainerIndex);
	}
}
