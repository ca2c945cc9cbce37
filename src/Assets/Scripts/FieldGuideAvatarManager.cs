using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Field guide avatar manager class.
/// </summary>
public class FieldGuideAvatarManager : MonoBehaviour
{
	/// <summary>
	/// The available AI avatars.
	/// </summary>
	public List<Sprite> Avatars = new List<Sprite>();
}
