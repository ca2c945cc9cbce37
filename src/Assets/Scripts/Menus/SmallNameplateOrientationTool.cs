/*
 * Copies one nameplate into every other slot in OtherNameplates, replacing any existing child
 * named Nameplate and orienting each copy by its slot index.
 */
using UnityEngine;
using Evo.PlaySpace;

public class SmallNameplateOrientationTool : MonoBehaviour
{
	public GameObject NameplatePrefab;
	public Transform[] OtherNameplates;
	public PlaySpaceUI PlaySpaceUI;
	
	public void CloneNameplate (int nameplateIndex, GameObject clonedNameplate) 
	{
		// Keeps the original object, since clonedNameplate is reused for each new copy.
		GameObject sourceNameplate = clonedNameplate;
		for(int i = 0; i < OtherNameplates.Length; i++)
		{
			if(i != nameplateIndex)
			{
				Transform checkNameplate = OtherNameplates[i].Find("Nameplate");
				if(checkNameplate != null)
				{
					// Destroyed immediately so the old child is gone before the copy takes the
					// same name.
					DestroyImmediate(checkNameplate.gameObject);
				}

				clonedNameplate = Instantiate(sourceNameplate);
				clonedNameplate.transform.SetParent(OtherNameplates[i]);
				clonedNameplate.name = "Nameplate";
				
				clonedNameplate.transform.localPosition = Vector3.zero;
				clonedNameplate.transform.localRotation = Quaternion.identity;
				clonedNameplate.transform.localScale = Vector3.one;

				float rotation = 0;
				// Slot 0 turns 90 degrees as Left, slot 1 turns 180 as Top and slot 2 turns 270 as
				// Right; any higher slot keeps 0, and its Position stays as copied.
				switch (i)
				{
                    case 0:
                        rotation = 90;
                        clonedNameplate.GetComponent<PlaySpaceNameplate>().Position = PlayerPosInPlaySpace.Left;
                        break;
					case 1:
						rotation = 180;
				        clonedNameplate.GetComponent<PlaySpaceNameplate>().Position = PlayerPosInPlaySpace.Top;
						break;
					case 2:
						rotation = 270;
				        clonedNameplate.GetComponent<PlaySpaceNameplate>().Position = PlayerPosInPlaySpace.Right;
						break;
				}
				clonedNameplate.transform.Find("LandingPad_Points/PointsBag").localRotation = Quaternion.Euler(0f, 0f, rotation);
				
				Debug.Log("SNOT " + i);
			}
		}

		// nameplateIndex must be a valid slot here, or this lookup throws.
		Debug.Log ("Duplicated " + OtherNameplates [nameplateIndex].name + " successfully!");
	}
}
