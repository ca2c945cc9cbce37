/*
 * Passes once the undo count passed in through SetStepsUndone reaches UndoTotal. With UndoTotal 0,
 * it passes before any undo happens.
 */
using Evo;
using UnityEngine;

namespace EvoSequence
{
    [System.Serializable]
    public sealed class UndoCondition : ISequenceCondition
    {
        public int UndoTotal = 0;
        /// <summary>
        /// This field is private and has no SerializeField, so Unity does not save it, and it
        /// starts at 0.
        /// </summary>
        private int _stepsUndone;

        public override void OnEnable()
        {
            base.hideFlags = HideFlags.HideAndDontSave;
        }

        public void SetStepsUndone(int stepsUndone)
        {
            _stepsUndone = stepsUndone;
        }

        public override SequenceConditionType ConditionType
        {
            get { return SequenceConditionType.Undo; }
        }

        public override bool EvaluateCondition()
        {
            return _stepsUndone >= UndoTotal;
        }
    }
}
