// Stand-in for I2 Localization (I2.Loc): a term's text comes from a shipped terms file, else it is the term itself.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static Dictionary<string, string> s_terms;

        // Terms file: Resources text asset "I2Languages", one "Term=Text" a line ("\n" in a text is a line break).
        private static Dictionary<string, string> Terms
        {
            get
            {
                if (s_terms != null) return s_terms;
                s_terms = new Dictionary<string, string>();
                TextAsset asset = Resources.Load<TextAsset>("I2Languages");
                if (asset != null)
                    foreach (string line in asset.text.Split('\n'))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0) s_terms[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).TrimEnd('\r').Replace("\\n", "\n");
                    }
                return s_terms;
            }
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null) =>
            !string.IsNullOrEmpty(Term) && Terms.TryGetValue(Term, out string text) ? text : Term;
    }

    // Shows its term's translation on the text component of its object.
    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty;

        public string Term { get => mTerm; set => SetTerm(value); }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize();
        }

        public void OnLocalize()
        {
            if (string.IsNullOrEmpty(mTerm)) return;
            string text = LocalizationManager.GetTermTranslation(mTerm);
            UnityEngine.UI.Text uiText = GetComponent<UnityEngine.UI.Text>();
            if (uiText != null) uiText.text = text;
            TMPro.TMP_Text tmpText = GetComponent<TMPro.TMP_Text>();
            if (tmpText != null) tmpText.text = text;
        }

        private void OnEnable() => OnLocalize();
    }
}
