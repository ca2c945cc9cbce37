using System;
using System.Linq;
using TMPro;
using UIWidgets;
using UnityEngine;

namespace EvoNews
{
    /// <summary>
    /// Evo News view.
    /// </summary>
    public class EvoNewsView : ListViewCustomHeight<EvoNewsLineView, EvoNewsLine>
    {
        private ObservableList<EvoNewsLine> _fullDataSource;

        ///<summary>
        /// Complete data set all messages sorted by newest first
        ///</summary>
        public ObservableList<EvoNewsLine> FullDataSource
        {
            get
            {
                return _fullDataSource;
            }
            set
            {
                // The old list is unsubscribed before the swap, so its later changes no longer
                // rebuild this view. Null is accepted and leaves DataSource untouched.
                if (_fullDataSource != null)
                {
                    _fullDataSource.OnChange -= UpdateDataSource;
                }

                _fullDataSource = value;

                if (_fullDataSource != null)
                {
                    _fullDataSource.OnChange += UpdateDataSource;
                }

                UpdateDataSource();
            }
        }

        private Func<EvoNewsLine, bool> _filter;
        ///<summary>
        /// Allows us to filter Data set
        ///</summary>
        public Func<EvoNewsLine, bool> Filter
        {
            get
            {
                return _filter;
            }

            set
            {
                // Setting a filter rebuilds the visible list at once. Null shows every line.
                _filter = value;
                UpdateDataSource();
            }
        }

        /// <summary> Update the data source based on filter. </summary>
        private void UpdateDataSource()
        {
            // With no full list, such as before Start, the visible DataSource is left as it is.
            if (FullDataSource == null)
            {
                return;
            }

            // Batching the clear and refill makes the list refresh once rather than once per added
            // line.
            DataSource.BeginUpdate();
            DataSource.Clear();
            if (_filter != null)
            {
                DataSource.AddRange(FullDataSource.Where(_filter));
            }
            else
            {
                DataSource.AddRange(FullDataSource);
            }

            DataSource.EndUpdate();
        }

        // Track start state for setting up data source
        private bool _isStarted;

        /// <inheritdoc/>
        public override void Start()
        {
            // Start can be called again because it is public. The guard keeps the setup from
            // repeating.
            if (_isStarted)
            {
                return;
            }

            //Setup connection to full data set
            _isStarted = true;
            base.Start();
            // Runs only if nothing was assigned before Start. The lines already in DataSource then
            // become the full set.
            if (_fullDataSource == null)
            {
                _fullDataSource = new ObservableList<EvoNewsLine>();
                //copy here to prevent overwriting base data
                _fullDataSource.AddRange(DataSource);
                _fullDataSource.OnChange += UpdateDataSource;
                UpdateDataSource();
            }
        }
        
        /// <summary>
        /// Clears the selection.
        /// </summary>
        public void ClearSelected()
        {
            // Only visible lines are cleared. Lines hidden by the filter keep their Selected flag.
            for (int i = 0; i < DataSource.Count; i++)
            {
                DataSource[i].Selected = false;
            }
        }
    }
}
