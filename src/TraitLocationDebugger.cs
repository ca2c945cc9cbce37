/*
 * Pressing M logs each trait's world position to two decimals. It does so only for a species whose
 * parent is BadgeContainer under PlayerBottom or PlayerTop.
 */
using Evo.PlaySpace;
using UnityEngine;

public class TraitLocationDebugger : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.M)) MakeItSo();
	}

	public void MakeItSo()
	{
		PSSpecies PSSpecies = this.GetComponent<PSSpecies>();
		if(transform.parent.name == "BadgeContainer" && (transform.parent.parent.name == "PlayerBottom" || transform.parent.parent.name == "PlayerTop"))
		{
			for (int i = 0; i < PSSpecies.Traits.Length; i++)
			{
				Debug.Log(name + " Badge Trait #" + i + ": " + PSSpecies.Traits[i].transform.position.ToString("F2"));
			}
		}
	}
}
