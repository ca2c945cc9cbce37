/*
 * Holds a list of general data strings, created empty with the object.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIDataFromSimulation 
{
    public List<string> generalData = new List<string>();
}
