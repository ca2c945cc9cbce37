using System;
using UIWidgets;

namespace EvoNews
{
    /// <summary>
    /// Evo News line.
    /// </summary>
    public class EvoNewsLine : IItemHeight
    {
        ///<summary>
        /// Type of Line
        ///</summary>
        public EvoNewsLineType LineType;

        ///<summary>
        /// ID stored on player to track history
        ///</summary>
        public int ID;

        ///<summary>
        /// Time stamp on message
        ///</summary>
        public DateTime Time;

        ///<summary>
        /// Title shown on the header
        ///</summary>
        public string Title;

        ///<summary>
        /// Message shown in the view
        ///</summary>
        public string Message;

        ///<summary>
        /// True if this line is the one active to view
        ///</summary>
        public bool Selected;

        ///<summary>
        /// True if this line has been clicked on
        ///</summary>
        public bool Read;

        #region IItemHeight implementation

        /// <summary>
        /// Stored per line through IItemHeight, so the custom-height list can lay out rows of
        /// different heights.
        /// </summary>
        private float _height;

        /// <summary> Height of item. </summary>
        public float Height
        {
            get { return _height; }

            set { _height = value; }
        }

        #endregion
    }
}
