/*
 * Resource paths for decks and EvoScripts: ResourcesPath is absolute under Application.dataPath,
 * while the bare folder strings are relative, the form Resources.Load takes elsewhere.
 */
using UnityEngine;

namespace Core.EvoScript
{
    public static class Constants
    {
        public static string ResourcesPath = Application.dataPath + "/Resources/";
        public static string DeckDataFolder = "DeckData/";
        public static string templatePath = Constants.ResourcesPath + "DeckData/Templates/";
        public static string EvoScriptsFolder = "EvoScripts/";
        /// <summary>
        /// Static initializers run in textual order, so EvoScriptsFolder must stay declared above
        /// the fields built from it.
        /// </summary>
        public static string EvoScriptPath = Constants.ResourcesPath + EvoScriptsFolder;
        public static string TraitScriptsFolder = EvoScriptsFolder + "cards/";
        public static string TraitScriptsPath = Constants.ResourcesPath + TraitScriptsFolder;
    }
}
