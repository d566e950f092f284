/*
 * One system-menu entry. ID is its command identifier and StringTitle its text. SystemMenuWindow
 * calls MenuItemClicked when that command arrives, and it raises Event_MenuItem_Click with the ID.
 */
using System;

namespace EvviVio.MVVM.ViewModels
{
    public class SystemMenuItemVM:ViewModelBase
    {
        public class ClickEventArgs : EventArgs
        {
            private int id;
            public int ID { get { return id; } }
            public ClickEventArgs(int itemID)
            {
                id = itemID;
            }
        }

        public int ID
        {
            get;
            set;
        }
        public string StringTitle
        {
            get;
            set;
        }
        public event EventHandler<ClickEventArgs> Event_MenuItem_Click;

        public void MenuItemClicked()
        {
            // Nothing is raised when there is no subscriber.
            if (Event_MenuItem_Click != null)
            {
                ClickEventArgs evt = new ClickEventArgs(ID);
                Event_MenuItem_Click(this, evt);
            }
        }
    }
}
