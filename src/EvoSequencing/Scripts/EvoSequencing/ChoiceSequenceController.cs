/*
 * Loads a scripted sequence asset picked by the platform's selected sequence type and index, and
 * builds a SequenceController for it. It also creates an option UI that it drives every frame.
 * Awake must finish its wiring before Update runs. Update advances the controller, streams text
 * while the controller is typing, and on the first frame after typing ends shows either text
 * inputs or option buttons.
 */
using Core.API;
using Evo.PlaySpace;
using UnityEngine;

namespace EvoSequence
{
    public class ChoiceSequenceController : MonoBehaviour
    {
        private SequenceController _controller;
        private SequenceOptionUI _optionUI;
        private bool _wasTyping;

        private void Awake()
        {
            int sequenceIndex = PlatformManager.Instance.SelectedSequenceIndex;
            // An index of zero or below falls back to the first sequence.
            if (sequenceIndex <= 0) sequenceIndex = 1;
            // Pads the number to two digits, so 7 becomes "07" and 12 stays "12".
            string sequenceNumber = sequenceIndex < 10 ? "0" + sequenceIndex : sequenceIndex.ToString();
            string resourcePath;
            // Tutorial sequences load from the "Initial" folder and prefix instead of using the
            // type name.
            if (PlatformManager.Instance.SelectedSequenceType == SequenceType.Tutorial)
            {
                resourcePath = "ScriptedSequence/Sequences/Initial/Initial" + sequenceNumber;
            }
            else
            {
                // For a type named X and index 3, this gives ".../X/X03".
                resourcePath = "ScriptedSequence/Sequences/" + PlatformManager.Instance.SelectedSequenceType.ToString() + "/" + PlatformManager.Instance.SelectedSequenceType.ToString() + sequenceNumber;
            }
            var sequence = Resources.Load<ScriptedSequence>(resourcePath);

            _controller = new SequenceController(sequenceIndex, false, sequence, false);
            this._controller.OnUIReadyForPhase(Phase.FOOD_CARD);
            this._optionUI = Instantiate(Resources.Load<SequenceOptionUI>("ScriptedSequence/UI/SequenceOption"));
            this._optionUI.transform.SetParent(this.transform, false);
            // The controller is assigned before InitializeUI is called.
            this._optionUI.Controller = this._controller;
            this._optionUI.InitializeUI();
        }

        // Update is called once per frame
        private void Update()
        {
            this._controller.UpdateController();
            if (_controller.IsTyping)
            {
                _optionUI.UpdateText(_controller.CurrentText);
            }
            else if (_wasTyping)
            {
                // _wasTyping holds the previous frame's IsTyping value, so this branch runs only
                // once, on the frame typing stops.
                if (_controller.HasTextInput)
                {
                    _optionUI.UpdateInputs();
                }
                else
                {
                    _optionUI.UpdateButtons(_controller.OptionTexts);
                }
            }
            // This value is kept for the next frame's edge check.
            _wasTyping = _controller.IsTyping;
        }
    }
}
