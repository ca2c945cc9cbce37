/*
 * Holds an inspector reference to a PSSpecies badge and nothing else.
 */
using UnityEngine;
using Evo.PlaySpace;

public class BadgeDebug : MonoBehaviour
{
    public PSSpecies badgeUI;
}
