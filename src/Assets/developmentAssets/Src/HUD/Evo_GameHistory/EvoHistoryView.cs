using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace EvoHistory
{
    /// <summary>
    /// The log tab of the play space chat: holds the lines GameHistoryLog adds, in the order they happened.
    /// </summary>
    public class EvoHistoryView : MonoBehaviour
    {
        public ScrollRect ScrollRect;

        public ObservableList<EvoHistoryLine> DataSource = new ObservableList<EvoHistoryLine>();
    }
}
