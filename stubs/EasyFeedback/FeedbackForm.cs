// Stand-in for Easy Feedback (EasyFeedback): the feedback form opens and closes; nothing is sent anywhere.
using UnityEngine;

namespace EasyFeedback
{
    public class FeedbackForm : MonoBehaviour
    {
        public bool IsOpen { get; private set; }

        public void Show() => IsOpen = true;
    }
}
