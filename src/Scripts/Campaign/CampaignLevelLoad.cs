/*
 * Starts a tutorial sequence at the given index from part 0 by setting the platform manager's
 * selection, then loading the play space.
 */
using UnityEngine;

public class CampaignLevelLoad : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
		
	}

    public void LoadLevel(int index)
    {
        PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.Tutorial;
        PlatformManager.Instance.SelectedSequenceIndex = index;
        PlatformManager.Instance.SelectedSequencePart = 0;
        PlatformManager.Instance.LoadPlaySpace();
    }
}
