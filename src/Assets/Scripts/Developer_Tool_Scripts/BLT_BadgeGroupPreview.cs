using UnityEngine;

public class BLT_BadgeGroupPreview : MonoBehaviour {

	public int NumberOfBadges;	// How many badges are previewed in this container (0 to 5)
}
