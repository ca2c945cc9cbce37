using UnityEngine;

/// <summary>
/// Holds the quantity widget prefab. PopulateWidgets visits four badge containers by index.
/// </summary>
public class BLT_WidgetMaker : MonoBehaviour {

	public GameObject BLT_BadgeQuantityAdjustWidget;	// Prefab for quantity slider widget

	// Use this for initialization
	void Start () {
	}

	// Iterates over the badge containers; no widgets are created
	public void PopulateWidgets () {
		
		for(int i = 0; i < 4; i++) {
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
