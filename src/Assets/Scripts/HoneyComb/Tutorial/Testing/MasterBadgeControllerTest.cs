/*
 * Forwards per-badge commands by index to the NewBadgeTest components in Badges. Population and
 * body size change by one step up or down, and Feed is passed straight through.
 */
using UnityEngine;

public class MasterBadgeControllerTest : MonoBehaviour
{
	public NewBadgeTest[] Badges;
	public AudioSource BadgeAudioSource;

	public AudioClip PopulationAdjust;
	public AudioClip BodySizeAdjust;

	public Transform FeedingLocation;
	public float FeedTweenHeight;

	public void AddPopulation(int badgeID)
	{
		Badges[badgeID].AdjustPopulation(1);
	}

	public void RemovePopulation(int badgeID)
	{
		Badges[badgeID].AdjustPopulation(-1);
	}

	public void AddBodySize(int badgeID)
	{
		Badges[badgeID].AdjustBodySize(1);
	}

	public void RemoveBodySize(int badgeID)
	{
		Badges[badgeID].AdjustBodySize(-1);
	}

	public void Feed(int badgeID)
	{
		Badges[badgeID].Feed();
	}
}
