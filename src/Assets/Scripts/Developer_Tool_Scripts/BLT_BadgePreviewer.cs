using UnityEngine;

public class BLT_BadgePreviewer : MonoBehaviour {

	public BLT_BadgeGroupPreview[] BadgeGroups;	// One group per badge container; its index is the container index

	public BadgePositions[] ContainerData;	// Position data of each badge container, in the same order as BadgeGroups

	public BadgePreview BadgePrefab;	// Prefab for a previewed badge

	void Start() {
		for (int i = 0; i < BadgeGroups.Length; i++) {
			CreateBadgesForContainer (i);
		}
	}

	// Removes every previewed badge from a container
	public void ClearContainer (int containerIndex) {
		foreach (BadgePreview badge in BadgeGroups [containerIndex].GetComponentsInChildren<BadgePreview> ()) {
			Destroy (badge.gameObject);
		}
	}

	// Places the group's number of badges at the container's positions for that count
	public void CreateBadgesForContainer (int containerIndex) {
		BLT_BadgeGroupPreview group = BadgeGroups [containerIndex];
		BadgePositions positions = ContainerData [containerIndex];
		group.transform.position = positions.BadgeContainerWorldPos;

		Vector3[] badgePositions;
		switch (group.NumberOfBadges) {
		case 1:
			badgePositions = positions.Count1Positions;
			break;
		case 2:
			badgePositions = positions.Count2Positions;
			break;
		case 3:
			badgePositions = positions.Count3Positions;
			break;
		case 4:
			badgePositions = positions.Count4Positions;
			break;
		case 5:
			badgePositions = positions.Count5Positions;
			break;
		default:
			return;
		}

		for (int i = 0; i < group.NumberOfBadges; i++) {
			BadgePreview badge = Instantiate (BadgePrefab, group.transform);
			badge.name = group.name + "_Badge" + i;
			badge.transform.localPosition = badgePositions [i];
			badge.gameObject.SetActive (true);
		}
	}
}
