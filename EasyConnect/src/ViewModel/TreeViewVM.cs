/*
 * A node of a lazily filled folder tree: each node holds its name, path, type, parent link and a
 * child list. Changing IsExpanded notifies bindings first and then raises Expanded, so a listener
 * can fill Children on demand. Selection only notifies.
 */
using System;
using System.Collections.ObjectModel;
using EasyConnect.Kernel;
using EvviVio.MVVM;

namespace EasyConnect.ViewModel
{
    /// <summary>
    /// One folder of Page_MapDrive's tree. Setting IsExpanded raises Expanded, where the page loads the children.
    /// </summary>
    public class TreeViewVM : ViewModelBase
    {
        #region "Private MemberVariable..."
        bool _isSelected;
        bool _isExpanded;
        #endregion



        #region "Constructor..."
        public TreeViewVM()
        {
            Children = new ObservableCollection<TreeViewVM>();
        }
        #endregion



        #region "Public Property..."
        public event EventHandler<EventArgs> Expanded;

        public string Name { get; set; }

        /// <summary>
        /// The folder's path on the NAS ("" for the share folders).
        /// </summary>
        public string FullPath { get; set; }

        public PathType Type { get; set; }

        public TreeViewVM Parent { get; set; }

        public ObservableCollection<TreeViewVM> Children { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged( "IsSelected" );
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Writing the same value again returns early, so Expanded is raised only on a real
                // change and a listener is not asked to load the same children twice.
                if ( _isExpanded == value )
                    return;
                _isExpanded = value;
                OnPropertyChanged( "IsExpanded" );

                // Expanded is raised on collapse as well as expand, so handlers must read
                // IsExpanded. Copying the delegate first keeps the null check and the call on the
                // same value.
                EventHandler<EventArgs> handler = Expanded;
                if ( handler != null )
                    handler( this, EventArgs.Empty );
            }
        }
        #endregion
    }
}
