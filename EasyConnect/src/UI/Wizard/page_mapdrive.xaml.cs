/*
 * Final wizard page where the user picks a drive letter, a folder on the device and a display name
 * for a mapped drive; On_Finish writes these into the DriveVM. The folder tree loads lazily: each
 * node gets a null placeholder child, and expanding it fetches subfolders through AdmVM in place
 * of the placeholder. _virList keeps the nodes as a flat pre-order list, so a row index times 16
 * gives a scroll offset; restoring the saved folder and type-to-search both scroll there with a
 * timer-driven animation, then select that row. Selecting a folder suggests a drive name not used
 * by other drives, and UpdateUI enables Finish only when a name and a folder are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvviVio;
using Utility;
using ASTUIWidget;
using System.IO;
using ASTComAPI;
using EasyConnect.ViewModel;
using EasyConnect.Kernel;
using EasyConnect.Resource;
using LanguageResource = EasyConnect.Resource.R.String;
using System.Windows.Input;
using ASTUIWidget.Wizards;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Security.Principal;

namespace EasyConnect.UI.Wizard
{
    /// <summary>
    /// Page_MapDrive.xaml 的交互逻辑
    /// </summary>
    public partial class Page_MapDrive : BaseWizardPage
    {
        /// <summary>
        /// Flat pre-order copy of the tree nodes: a parent comes first, then its loaded children in
        /// order. Indices here are treated as row numbers for scrolling.
        /// </summary>
        List<TreeViewVM> _virList = new List<TreeViewVM>();
        /// <summary>
        /// Assumed height of one tree row and also the distance moved per animation tick, so index
        /// 5 maps to offset 80.
        /// </summary>
        const Int32 _animateEachScrollHeight = 16;
        /// <summary>
        /// Fires every millisecond on a thread-pool thread, so its handler hops to the UI thread.
        /// </summary>
        System.Timers.Timer _animateTime = new System.Timers.Timer(1);
        System.Timers.ElapsedEventHandler _animateHandler;

        DriveVM _vm;
        AdmVM _admVM;
        private String _cmdKey;
        /// <summary>
        /// Target vertical offset of the scroll animation, always a multiple of the row height.
        /// </summary>
        private Double _animateValue;

        public Page_MapDrive(AdmVM admVM, DriveVM driveVM, String cmdKey = null)
            : base()
        {
            InitializeComponent();
            this._vm = driveVM;
            this._admVM = admVM;
            this._vm.IsRememberPW = this._admVM.IsRememberPW;
            // Without an explicit key, the key is read from the shared wizard data. A missing
            // entry or a non-string value leaves it null.
            if (cmdKey != null)
                this._cmdKey = cmdKey;
            else
            {
                Object outValue;
                WizardData.TryGetValue(WizardDataKey.CmdKey, out outValue);
                this._cmdKey = outValue as String;
            }

            CMB_Letter.ItemsSource = _vm.DriveLetterList;

            // The letter list holds entries like "E:", so the stored letter gets a colon before
            // the lookup. If the letter is not found, the first entry is used.
            Int32 index = _vm.DriveLetterList.IndexOf(String.Format("{0}:", _vm.DriveLetter));

            CMB_Letter.SelectedIndex = index == -1 ? 0 : index;

            LayoutRoot.DataContext = _vm;

            this.IsLastPage = true;

            // In edit mode the existing settings are already complete, so Finish is allowed before
            // the user changes anything.
            if (this._cmdKey == "CmdKey_Edit")
            {
                TXT_Title.Title = LanguageControl.GetString(LanguageResource.str_edit_map_drive);
                this.CanGoToNextPage = true;
            }
        }

        public override Boolean? On_Finish()
        {
            // Takes the first character of the selected entry, so "E:" becomes 'E'.
            this._vm.DriveLetter = ((String)CMB_Letter.SelectedItem).ElementAtOrDefault(0);
            TreeViewVM viewVM = this.TV_Tree.SelectedItem as TreeViewVM;

            // The root node has an empty path, so it is stored as "/".
            this._vm.DriveRootFolder = viewVM.FullPath == "" ? "/" : viewVM.FullPath;
            this._vm.DriveName = this.TXTBOX_DriveName.Text;
            return base.On_Finish();
        }

        public override bool On_Cancel()
        {
            return base.On_Cancel();
        }

        private void On_TreeView_Initialized(object sender, EventArgs e)
        {
            if (!this.TV_Tree.Items.IsEmpty)
            {
                TreeViewVM viewVM = this.TV_Tree.Items.GetItemAt(0) as TreeViewVM;
                // When the tree is not empty, its first node is selected.
                viewVM.IsSelected = true;
            }
            foreach (TreeViewVM item in this.TV_Tree.Items)
            {
                this.AutoExpandedAndSelect(item);
            }
        }

        private void On_TreeView_Loaded(object sender, RoutedEventArgs e)
        {
            // Adds the root node, whose empty path means the device root.
            GetRootTree();

            //自动选中当前路径的Drive          
            if (_virList.Count > 0 && this._vm.DriveRootFolder != "")
            {
                Int32 index = _virList.IndexOf(this._virList.FirstOrDefault(x => x.FullPath == this._vm.DriveRootFolder));
                this.AnimateScroll(index);
            }
        }

        private void On_TreeViewItem_Expanded(object sender, EventArgs e)
        {
            TreeViewVM viewVM = (TreeViewVM)sender;
            // Runs on both expand and collapse. The node is selected either way, but children are
            // loaded only on expand.
            viewVM.IsSelected = true;
            if (!viewVM.IsExpanded) { return; }
            this.Cursor = Cursors.Wait;
            //移除上次展开时加入的子孙项目，以免 _virList 的索引与树不符
            _virList.RemoveAll(x =>
            {
                for (TreeViewVM p = x.Parent; p != null; p = p.Parent)
                    if (p == viewVM) return true;
                return false;
            });
            // Removes the placeholder and any earlier children, so Children.Count grows from zero
            // as folders are added below.
            viewVM.Children.Clear();

            try
            {
                List<NasFileInfo> folderList = _admVM.GetFolderList(viewVM.FullPath);
                // Sorting by name keeps the list order and the rows in step. Any failure is
                // swallowed and leaves the node with no children.
                foreach (var item in folderList.OrderBy(x => x.Name))
                {
                    TreeViewVM vm = new TreeViewVM();
                    vm.FullPath = item.Path;
                    vm.Name = item.Name;
                    AddTreeViewItem(vm, PathType.Folder, viewVM);
                }
            }
            catch (Exception)
            {
            }

            this.Cursor = Cursors.Arrow;
        }

        private void On_TreeView_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Cycles through the rows after the selected one, wrapping around, for at most Count
            // steps. With 5 rows and row 2 selected, it tries 3, 4, 0, 1, 2. With no selection the
            // loop does not run.
            Int32 selectedIndex = this._virList.IndexOf(this.TV_Tree.SelectedItem as TreeViewVM);
            for (int count = 0; count < _virList.Count && selectedIndex != -1; count++)
            {
                selectedIndex = (selectedIndex + 1) % _virList.Count;
                // Compares without case the start of each name with the typed text. A name shorter
                // than the text cannot match.
                String namePrefix = _virList[selectedIndex].Name.Substring(0, Math.Min(e.Text.Length, _virList[selectedIndex].Name.Length));
                if (String.Compare(namePrefix, e.Text, true) == 0)
                {
                    AnimateScroll(selectedIndex);
                    break;
                }
            }
        }

        private void On_AnimateTimeUp(
            object sender,
            System.Timers.ElapsedEventArgs e,
            ScrollViewer scrollViewer)
        {
            _animateTime.Stop();
            // The gap is the current offset minus the target: positive means scroll up, negative
            // means scroll down.
            Double gapValue = scrollViewer.VerticalOffset - _animateValue;

            // Each tick moves one row toward the target, or by the rest of the gap when it is
            // under a row. Scrolls are queued on the dispatcher, so the next tick sees the new
            // offset. Example: target 80 from 0 takes five steps of 16.
            if (gapValue != 0)
            {
                if (gapValue >= _animateEachScrollHeight)
                {
                    this.TV_Tree.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - _animateEachScrollHeight);
                    }));
                }
                else if (gapValue <= -_animateEachScrollHeight)
                {
                    this.TV_Tree.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + _animateEachScrollHeight);
                    }));
                }
                else
                {
                    this.TV_Tree.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - gapValue);
                    }));
                }
                this.TV_Tree.Dispatcher.BeginInvoke((Action)(() =>
                {
                    scrollViewer.ScrollToLeftEnd();
                }));

                _animateTime.Start();
            }

            // Stops when the target is reached, or when the view is at its bottom and the target
            // lies lower and cannot be reached. Then the row at target/16 is selected.
            if ((scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight && gapValue < 0) || gapValue == 0)
            {
                Int32 index = Convert.ToInt32(_animateValue / _animateEachScrollHeight);
                _animateTime.Enabled = false;
                this._virList[index].IsSelected = true;
            }
        }

        #region Ui Bind

        private void On_Page_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
            this.TXTBOX_DriveName.SelectAll();
            this.TXTBOX_DriveName.Focus();
        }

        private void On_TXTBOX_DriveName_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateUI();
        }

        private void On_CMB_Letter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateUI();
        }

        private void On_TV_Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var selectedItem = this.TV_Tree.SelectedItem as TreeViewVM;
            if (selectedItem != null)
            {
                FormatDriveName(selectedItem.Name, this._admVM.CloudID);
            }
            UpdateUI();
        }

        void UpdateUI()
        {
            // Finish stays disabled until a drive name is entered and a folder is selected.
            if (this.TXTBOX_DriveName.Text != "" && this.TV_Tree.SelectedItem != null)
            {
                this.CanGoToNextPage = true;
            }
            else
            {
                this.CanGoToNextPage = false;
            }


            // When the password is not remembered, the auto-mount area gets a tooltip built from
            // the remember-password text.
            if (!this._vm.IsRememberPW)
            {
                String tips = String.Format(Utility.LanguageControl.GetString(LanguageResource.str_wizard_drive_auto_mount_tip),
                    Utility.LanguageControl.GetString(LanguageResource.str_remember_pw));
                this.GD_AutoMount.ToolTip = tips;
            }
        }
        #endregion

        #region 初始化树
        void GetRootTree()
        {
            TreeViewVM vm = new TreeViewVM();
            vm.FullPath = "";
            vm.Name = "ADM";
            // Root node added with no parent, so it goes to the end of _virList.
            AddTreeViewItem(vm, PathType.Folder);
            vm.IsExpanded = true;
        }

        void AutoExpandedAndSelect(TreeViewVM item)
        {

        }

        void AddTreeViewItem(TreeViewVM vm, PathType type, TreeViewVM parentItem = null)
        {
            vm.Type = type;
            vm.Expanded += new EventHandler<EventArgs>(this.On_TreeViewItem_Expanded);

            switch (type)
            {
                case PathType.Drive:
                    // A null child gives each new node something to expand.
                    // On_TreeViewItem_Expanded replaces it with real folders.
                    vm.Children.Add(null);
                    break;
                case PathType.Folder:
                    vm.Children.Add(null);
                    break;
            }

            if (parentItem == null)
            {
                this.TV_Tree.Items.Add(vm);
                this._virList.Add(vm);
            }
            else
            {
                vm.Parent = parentItem;
                parentItem.Children.Add(vm);
                // Children.Count already includes this node, so the first child lands right after
                // its parent, the second one after that, and so on.
                _virList.Insert(this._virList.IndexOf(parentItem) + parentItem.Children.Count, vm);
            }
        }

        void AnimateScroll(Int32 toIndex)
        {
            if (toIndex >= 0)
            {
                // Gets the tree's inner ScrollViewer by its name in the control template.
                ScrollViewer scrollViewer = this.TV_Tree.Template.FindName("_tv_scrollviewer_", this.TV_Tree) as ScrollViewer;
                //计时器在线程池上触发：滚动与选中在 UI 线程上执行；每次只保留一个处理程序
                _animateTime.Elapsed -= _animateHandler;
                _animateHandler = (sender, e) => this.Dispatcher.Invoke(() => this.On_AnimateTimeUp(sender, e, scrollViewer));
                _animateTime.Elapsed += _animateHandler;
                // Converts the row index to a pixel offset, for example index 3 to 48. Enabling
                // the timer starts the ticks.
                _animateValue = toIndex * _animateEachScrollHeight;
                _animateTime.Enabled = true;
            }
        }

        void FormatDriveName(String folderName, String cloudID)
        {
            // Starts from "folder (cloud)" and checks it against every other drive, leaving out
            // the one being edited.
            String driveName = String.Format("{0} ({1})", folderName, cloudID);
            var list = _admVM.GetDriveList();
            Int32 count = 0;
            for (int i = 0; i < list.Count; i++)
            {
                DriveVM vm = list.ElementAt(i);
                if (vm.DriveName == driveName && vm != this._vm)
                {
                    driveName = String.Format("{0}({2}) ({1})", folderName, cloudID, ++count);
                    // After each clash, the number goes up and the scan restarts from the first
                    // drive. For example, with "Docs (x)" and "Docs(1) (x)" taken, the result is
                    // "Docs(2) (x)".
                    i = -1;
                }
            }

            // If the name is too long, the cloud part is dropped. A folder name that is itself too
            // long is cut to the limit. Otherwise the name is the plain folder name, or
            // "folder(n)" cut to the limit when a number was needed.
            if (driveName.Length > TXTBOX_DriveName.MaxLength)
            {
                if (folderName.Length > TXTBOX_DriveName.MaxLength)
                {
                    driveName = folderName.Substring(0, TXTBOX_DriveName.MaxLength);
                }
                else if (count == 0)
                {
                    driveName = folderName;
                }
                else
                {
                    driveName = String.Format("{0}({1})", folderName, count);
                    driveName = driveName.Substring(0, Math.Min(driveName.Length, TXTBOX_DriveName.MaxLength));
                }

            }

            // Replaces whatever the user typed each time the selected folder changes.
            this.TXTBOX_DriveName.Text = driveName;
        }
        #endregion
    }
}
