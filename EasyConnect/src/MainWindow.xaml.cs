/*
 * Main window of the connection manager. It loads saved ADM connections from the registry and
 * shows them in one list, each with its mapped drives listed right below it. Connecting,
 * reconnecting and shutdown run in the background. BeginRunConnections inserts the drives and
 * starts the connections. Item commands come back through On_ConnVM_CommandAction, and broken
 * items reach On_ConnVM_ConnectionBreak. That handler either queues them for the loop started by
 * BeginReconnectHandle or adds them to a fail list shown as a tray balloon. Closing the active
 * window hides it to the tray; exiting stops every connection before shutdown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Utility;
using EasyConnect.RegOperation;
using EasyConnect.UI;
using EasyConnect.UI.Dialog;
using EasyConnect.ViewModel;
using ASTUIWidget.Dialogs;
using EvviVio.MVVM.ViewModels;
using ASTComAPI;
using EasyConnect.Common;
using EasyConnect.UI.Wizard;
using ASTUIWidget.Wizards;

namespace  EasyConnect
  {
  /// <summary>
  /// MainWindow.xaml 的互動邏輯
  /// </summary>

  public partial class MainWindow : EvviVio.Controls.SystemMenuWindow
    {
    #region "Private MemberVariable..."
    /// <summary>
    /// Tray icon with its Open and Exit menu; created in InitTrayIcon when the window loads, so it
    /// is null before then.
    /// </summary>
    WinTray                            						 _winTray;
    /// <summary>
    /// Items waiting for the reconnect loop; both enqueue and dequeue lock the queue itself.
    /// </summary>
    Queue<ConnectionVM>                             _reconnectQueue;
    /// <summary>
    /// Items that broke too often, gathered under a lock on this list and reported together in one
    /// balloon before it is cleared.
    /// </summary>
    List<ConnectionVM>                              _reconnectFailList;
    /// <summary>
    /// Set whenever an item is queued and cleared by the loop once the queue is empty; the loop
    /// polls it.
    /// </summary>
    bool                               						_reconnectStart;
    /// <summary>
    /// Set on exit; ends the reconnect loop and makes later exit requests return at once.
    /// </summary>
    bool                               						_reconnectExit;
    /// <summary>
    /// Lets the load setup run once, since the constructor may call On_Window_Loaded before the
    /// window is shown; exit is refused until it is set.
    /// </summary>
    bool                               						_isWndLoaded;
    /// <summary>
    /// Shared by background tasks for reconnect delays, so every use locks it, as Random is not
    /// thread safe.
    /// </summary>
    Random                                          _random = new Random();
    #endregion



    #region "Public MemberVariable..."
    public LanguageControl              LangCtrl;
    public ConnectionCollection         Connections;
    #endregion



    #region "Constructor..."
    /// <summary>
    /// Language and settings load before the connections so their text is ready. The collection's
    /// command action is set before the collection-changed command runs once, so that run reaches
    /// On_ConnColle_CommandAction and sets the welcome panel's visibility.
    /// </summary>
    public MainWindow()
      {
      InitializeComponent();

      _reconnectQueue   = new Queue<ConnectionVM>();
      _reconnectFailList = new List<ConnectionVM>();

      LangCtrl = new LanguageControl( true, @"Software\DALTANIA\Easy Connect" );
      LangCtrl.LoadLanguage( LangCtrl.CurrentLanguage.Name );

      SettingCtrl.Settings.LoadSetting();

      //讀取並建置 Connection 物件集合
      this.Connections = RegMethod.LoadConections();
      this.Connections.CommandAction = On_ConnColle_CommandAction;
      this.Connections.CmdCollectionChanged.Execute( null );

      this.MainBtn_Add.DataContext       = this.Connections;
      this.LB_Connections.ItemsSource    = this.Connections;
      this.UC_Welcome.DataContext        = this.Connections;

      CMB_Lang.ItemsSource               = LangCtrl.Languages;
      CMB_Lang.SelectedItem              = LangCtrl.CurrentLanguage;

			//確認是否為自動啟動登入
			bool isAutoStart = Convert.ToBoolean( Application.Current.Properties[ "IsAutoStart" ] );

			// When started automatically, the window stays hidden and its load setup runs
			// directly. The tray, the connections, the reconnect loop and the update check all
			// start without the window appearing.
			if ( isAutoStart == true )
				{
				this.Visibility = Visibility.Hidden;
				On_Window_Loaded( null, null );
				}
      }
    #endregion



    #region "Environmental"
    void On_SysMenu_Update_Clicked( object sender, EvviVio.MVVM.ViewModels.SystemMenuItemVM.ClickEventArgs e )
      {
      // true passes -active to the updater, unlike the silent check made when the window loads.
      Launch_Live_Update( true );
      }

    void On_SysMenu_About_Clicked( object sender, EvviVio.MVVM.ViewModels.SystemMenuItemVM.ClickEventArgs e )
      {
      string wnd_title = (string)Application.Current.TryFindResource( "str_sysmenu_about");
      AboutDialog dlg = new AboutDialog( wnd_title,
                                         @"..\UI\Icon\icon_logo.png",
                                         @"EZ Connect" );
      dlg.Owner = Window.GetWindow( this );
      dlg.ShowDialog();
      }

    /// <summary>
    /// The close is always cancelled. An active window only hides to the tray and shows a one-time
    /// tip. Any other close goes through the exit path, which may ask the user and then shuts the
    /// application down.
    /// </summary>
    private void On_Window_Closing( object sender, CancelEventArgs e )
      {
      if ( this.IsActive == true )
        {//最小化至TrayIcon
          e.Cancel = true;
          this.Hide();
          this.ShowRunBackgroundTip();
        }
      else
        {//關閉程式
        e.Cancel = true;
        On_MenuItem_Exit_Click( null, null );
        }
      }

    /// <summary>
    /// Runs its setup once; any later call returns at the _isWndLoaded check. A negative Top is
    /// moved to 0.
    /// </summary>
    private void On_Window_Loaded( object sender, RoutedEventArgs e )
      {
      if ( _isWndLoaded == true )
        return;
      RegMethod.SetMainWindowTitle( this.Title );

			if ( this.Top < 0.0 )
				this.Top = 0.0;

      // The tray comes first because balloon tips from the reconnect loop use _winTray; then the
      // connections start and the reconnect loop begins polling.
      InitTrayIcon();
      BeginRunConnections();
      BeginReconnectHandle();
      this.Launch_Live_Update( false );

      _isWndLoaded = true;
      }

    private void On_Window_Activated( object sender, EventArgs e )
      {
      //當 Window Active 時會去檢查 Drive 是否有 Volume Label Name 更動，若有則進行暫時性更新
      //並不會去更新 Registry 中的資料
      //「因是暫時性更新故不會處理「正在連線」及「初始化」狀態」
      foreach ( ConnectionVM connVM in this.Connections )
        {
        // Only mounted map-drive items are checked. The label is read on a background task, so the
        // UI thread does not wait on the drive.
        if ( connVM.ConnType == ConnectionVM.ConnTypes.MapDrive && connVM.Status == ConnectionVM.ConnStatus.Mounted )
          {
          DriveVM driveVM = connVM as DriveVM;
          DriveInfo drInfo = new System.IO.DriveInfo( driveVM.DrivePath );

          Task.Factory.StartNew( () =>
                                      {
                                      try
                                        {
                                        // The name changes only when the drive is ready and its
                                        // label differs; any exception leaves the name as it was.
                                        if ( drInfo.IsReady && driveVM.DriveName != drInfo.VolumeLabel )
                                          {
                                          driveVM.DriveName = drInfo.VolumeLabel;
                                          RegMethod.SaveDriveConnection( GetParentVM( driveVM ), driveVM );
                                          }
                                        }
                                      catch ( Exception ex )
                                        {
                                        }
                                      }
                               );
          }
        }
      }
    #endregion



    #region "Control Event Handle..."
    /// <summary>
    /// The icon comes from the application's resources, and the menu text from the current
    /// language; the text is set again in On_BTN_Setting_Click after a change.
    /// </summary>
    void InitTrayIcon()
      {
      //載入Tray控制物件組
      _winTray = new WinTray( System.Windows.Application.GetResourceStream( new Uri( @"pack://application:,,,/UI/Icon/icon_app.ico" ) ).Stream );
      _winTray.MenuItem_Open.Click  += On_MenuItem_Open_Click;
      _winTray.MenuItem_Exit.Click  += On_MenuItem_Exit_Click;
      _winTray.TrayIcon.DoubleClick += On_TrayIcon_DoubleClick;
      _winTray.MenuItem_Open.Text = LanguageControl.GetString( "str_open" );
      _winTray.MenuItem_Exit.Text = LanguageControl.GetString( "str_exit" );
      }

    /// <summary>
    /// Same as the Open menu item: show the window, restore it from minimized and bring it to the
    /// front.
    /// </summary>
    private void On_TrayIcon_DoubleClick( object sender, EventArgs e )
      {
      this.Show();
      this.WindowState = System.Windows.WindowState.Normal;
      this.Activate();
      }

    void On_MenuItem_Open_Click( object sender, EventArgs e )
      {
      this.Show();
      this.WindowState = System.Windows.WindowState.Normal;
      this.Activate();
      }

    /// <summary>
    /// Exit runs at most once, and only after the window has loaded. If any item is connecting or
    /// connected, the user may cancel. Then the tray icon is removed and every item is stopped in
    /// parallel and waited for. Only after that is the reconnect loop told to end and the
    /// application shut down.
    /// </summary>
    void On_MenuItem_Exit_Click( object sender, EventArgs e )
      {
      if ( _reconnectExit == true ||
           _isWndLoaded == false )
        return;

      Boolean isAnyConnection = false;

      foreach ( ConnectionVM connVM in this.Connections )
        {
        if ( connVM.Status == ConnectionVM.ConnStatus.Connecting ||
             connVM.Status == ConnectionVM.ConnStatus.Connected )
          {
          isAnyConnection = true;
          break;
          }
        }

      if ( isAnyConnection == true )
        {
        Dlg_Ask_Exit dlg = new UI.Dialog.Dlg_Ask_Exit(); 
        dlg.Owner = this; 
        if ( dlg.ShowBaseDialog() == ButtonResult.Cancel ) 
          return; 
        }

      if ( _winTray != null )
        _winTray.TrayIcon.Dispose();

      //等待所有連線停止 (登出、解除磁碟對應) 後再結束程式
      List<Task> stopTasks = new List<Task>();
      foreach ( ConnectionVM vm in this.Connections )
        {
        stopTasks.Add( Task.Factory.StartNew( () => { vm.StopConnect(); } ) );
        }
      // Blocks the UI thread until every StopConnect returns, so logouts and drive unmapping
      // finish before Shutdown.
      Task.WaitAll( stopTasks.ToArray() );

      _reconnectExit = true;
      System.Windows.Application.Current.Shutdown();
      }

    /// <summary>
    /// Asks for a 2000 ms balloon with the product title; this depends on _winTray, so it works
    /// only after InitTrayIcon.
    /// </summary>
    void Show_BalloonTip( string tipText, System.Windows.Forms.ToolTipIcon icon ) 
      {
      string title = LanguageControl.GetString( "str_aec_title" );
      _winTray.TrayIcon.ShowBalloonTip( 2000, title, tipText, icon );
      }

    /// <summary>
    /// Loads the chosen language and refreshes the two system menu titles, which are set in code.
    /// </summary>
    private void On_Language_Selection_Changed( object sender, SelectionChangedEventArgs e )
      {
      LanguageData data = LangCtrl.GetLangData( CMB_Lang.SelectedIndex );
      LangCtrl.LoadLanguage( data.Name );

      SYSMENU_Liveupdate.StringTitle = LanguageControl.GetString("str_sysmenu_update");
      SYSMENU_About.StringTitle      = LanguageControl.GetString("str_sysmenu_about");
      }

    void On_BTN_Help_Click( object sender, RoutedEventArgs e )
      {
      FVB_Helper.Visibility = Visibility.Visible;
      }

    /// <summary>
    /// After OK, all text set in code is refreshed: the tray menu, the system menu and each item's
    /// strings.
    /// </summary>
    void On_BTN_Setting_Click( object sender, RoutedEventArgs e )
      {
      Dlg_Setting dlg = new EasyConnect.UI.Dialog.Dlg_Setting( this.LangCtrl ); 
      dlg.Owner = this; 
      ButtonResult result = dlg.ShowBaseDialog(); 
      if ( result == ButtonResult.OK ) 
        { 
        //需要重新設定所有模組顯示文字 
        _winTray.MenuItem_Open.Text = LanguageControl.GetString("str_open");
        _winTray.MenuItem_Exit.Text = LanguageControl.GetString("str_exit");
        SYSMENU_Liveupdate.StringTitle = LanguageControl.GetString("str_sysmenu_update");
        SYSMENU_About.StringTitle      = LanguageControl.GetString("str_sysmenu_about");
        foreach ( ConnectionVM connVM in this.Connections ) 
          { 
          connVM.UpdateMultiLangString();
          } 
        }
      }

    /// <summary>
    /// Shrinks the help panel toward the help button while fading it over 0.3 s. It then hides the
    /// panel and resets its size, opacity and offset at once, so the next open shows it at full
    /// size.
    /// </summary>
    void On_FVB_Helper_Closing( object sender, EventArgs arg )
      {
      this.FVB_Helper.ShowContent( false ); //先隱藏 Content 物件

      double animationSeconds = 0.3;

      Point pointHelperOffset = FVB_Helper.TransformToAncestor( this ).Transform( new Point(0,0) );
      Point pointButtonOffset = BTN_Help.TransformToAncestor( this ).Transform( new Point(0,0) );

      double oldWidth  = FVB_Helper.ActualWidth;
      double oldHeight = FVB_Helper.ActualHeight;

      // The offset that centres the panel on the button: a button at x 500 and 40 wide with a
      // 400-wide panel at x 100 gives 500 + (40 - 400) / 2 - 100 = 220.
      double finalX = pointButtonOffset.X + ( BTN_Help.ActualWidth - FVB_Helper.ActualWidth ) / 2.0 - pointHelperOffset.X;
      double finalY = pointButtonOffset.Y + ( BTN_Help.ActualHeight - FVB_Helper.ActualHeight ) / 2.0  - pointHelperOffset.Y;

      TranslateTransform trans = new TranslateTransform();
      FVB_Helper.RenderTransform = trans;

      // Width and height start at a fifth of full size and end at 1; opacity goes from 0.7 to 0.2;
      // the move starts a third of the way to the target.
      DoubleAnimation da1 = new DoubleAnimation( oldWidth / 5.0, 1, TimeSpan.FromSeconds( animationSeconds ) );
      DoubleAnimation da2 = new DoubleAnimation( oldHeight / 5.0 , 1, TimeSpan.FromSeconds( animationSeconds ) );
      DoubleAnimation da3 = new DoubleAnimation( 0.7, 0.2, TimeSpan.FromSeconds( animationSeconds ) );

      DoubleAnimation da4 = new DoubleAnimation( finalX / 3.0 , finalX , TimeSpan.FromSeconds( animationSeconds ) );
      DoubleAnimation da5 = new DoubleAnimation( finalY / 3.0, finalY, TimeSpan.FromSeconds( animationSeconds ) );

      // Only da2's end is handled, since all five animations last the same time. The zero-length
      // animations then jump width, height, opacity and offset back to their full values, and hold
      // them there.
      da2.Completed += ( s, eArgs ) =>  
                         {  
                         this.FVB_Helper.Visibility = Visibility.Hidden;
                         DoubleAnimation da11 = new DoubleAnimation( 0, oldWidth, TimeSpan.FromSeconds( 0 ) );  
                         DoubleAnimation da22 = new DoubleAnimation( 0 , oldHeight, TimeSpan.FromSeconds( 0 ) );  
                         DoubleAnimation da33 = new DoubleAnimation( 1 , TimeSpan.FromSeconds( 0 ) );  

                         DoubleAnimation da44 = new DoubleAnimation( 0 , TimeSpan.FromSeconds( 0 ) );  
                         DoubleAnimation da55 = new DoubleAnimation( 0 , TimeSpan.FromSeconds( 0 ) );  
                         this.FVB_Helper.BeginAnimation( ContentControl.WidthProperty, da11 );  
                         this.FVB_Helper.BeginAnimation( ContentControl.HeightProperty, da22 );  
                         this.FVB_Helper.BeginAnimation( ContentControl.OpacityProperty, da33 );  
                         trans.BeginAnimation( TranslateTransform.XProperty, da44 );  
                         trans.BeginAnimation( TranslateTransform.YProperty, da55 );
                         this.FVB_Helper.ShowContent( true );
                         };   

      this.FVB_Helper.BeginAnimation( ContentControl.WidthProperty, da1 );  
      this.FVB_Helper.BeginAnimation( ContentControl.HeightProperty, da2 );  
      this.FVB_Helper.BeginAnimation( ContentControl.OpacityProperty, da3 );  
      trans.BeginAnimation( TranslateTransform.XProperty, da4 );  
      trans.BeginAnimation( TranslateTransform.YProperty, da5 );
      }      
    #endregion



    #region "WPF User Control Event..."
    /// <summary>
    /// Handles commands from the collection itself: adding an ADM item, and showing the welcome
    /// panel only while the list is empty. Unknown keys are ignored, and it always returns true.
    /// </summary>
    bool On_ConnColle_CommandAction( string cmdKey, ConnectionCollection collection )
      {
      switch ( cmdKey )
        {
        case "CmdKey_AddConnection_ADM" :
          this.AddConnADM();
          break;

        case "CmdKey_CollectionChanged" :
          {
          if ( collection.Count == 0 )
            this.UC_Welcome.Visibility = System.Windows.Visibility.Visible;
          else
            this.UC_Welcome.Visibility = System.Windows.Visibility.Hidden;
          }
          break;

        default :
          break;
        }

      return ( true );
      }

    /// <summary>
    /// Dispatch for commands raised by each item. Run and Reconnect start their connects off the UI
    /// thread, while Stop and Abort run inline. Unknown keys are ignored, and it always returns
    /// true.
    /// </summary>
    bool On_ConnVM_CommandAction( string cmdKey, ConnectionVM vm )
      {
      switch ( cmdKey )
        {
        case "CmdKey_Remove" :
          this.RemoveConnection( vm );
          break;

        case "CmdKey_Run" :
          // StartConnect runs on a task so the UI stays responsive while it connects.
          Task.Factory.StartNew( () => vm.StartConnect() );
          break;

        case "CmdKey_Stop" :
          vm.StopConnect();
          break;

        case "CmdKey_Open" :
          vm.Open();
          break;

        case "CmdKey_CreateDrive" :
          this.AddConnDrive( vm as AdmVM );
          break;

        case "CmdKey_Edit" :
          this.EditConnection( vm );
          break;

        case "CmdKey_Reconnect" :
          this.ReconnectConnection( vm );
          break;

        case "CmdKey_OpneInformation" :
          vm.OpenInformation();
          break;

        case "CmdKey_WakeUpWOW" :
          {
          AdmVM adm = vm as AdmVM;
          adm.WakeupWowDevice();
          }
          break;
        case "CmdKey_Abort" :
          vm.AbortConnection();
          break;
        default :
          break;
        }

      return ( true );
      }
    #endregion



    #region "EasyConnect Core Function..."
    /// <summary>
    /// Decides what happens to a broken item by its ConnectionBreakCount. Counts 1 to 3 are queued
    /// for reconnect, after a random delay when EnableDelayReconnect is set. At 4 and above, an ADM
    /// with WowNeedReTryConnect set is still queued. Any other item is added once to the fail list.
    /// </summary>
    void On_ConnVM_ConnectionBreak( ConnectionVM sender, EventArgs e )
      {
      if ( sender.ConnectionBreakCount > 3 )
        {
        if ( sender.ConnType == ConnectionVM.ConnTypes.ADM &&
             ( sender as AdmVM ).WowNeedReTryConnect == true )
          { //特例判斷，當係啟用 WOW 且允許再重試連線
          Enqueue_Reconnect( sender );
          return;
          }

        lock ( _reconnectFailList )
          {
          // The IndexOf check keeps one entry per item even if it breaks again before the balloon
          // is shown.
          if ( _reconnectFailList.IndexOf( sender ) < 0 )
            _reconnectFailList.Add( sender );
          }
        }
      else
        {
        if ( sender.EnableDelayReconnect == true )
          {
          // The delay runs on its own task so the caller is not held up. It spreads the reconnects
          // of several broken items over up to five seconds, and the item shows Connecting while
          // it waits.
          Task.Factory.StartNew( () => {
                                   //設定狀態為連線中
                                   sender.Status = ConnectionVM.ConnStatus.Connecting;
                                  
                                   //等待隨機時間
                                   int randomMilliseconds;
                                   lock ( _random )
                                     randomMilliseconds = _random.Next( 0, 5001 );
                                   // SpinUntil with a condition that is never true simply waits
                                   // out randomMilliseconds, between 0 and 5000.
                                   SpinWait.SpinUntil( () => { return ( false ); }, randomMilliseconds ); 

                                   //設定狀態為等候連線
                                   sender.Status = ConnectionVM.ConnStatus.Waiting;

                                   Enqueue_Reconnect( sender );
                                   }
                           ); 
          }
        else
          {
          Enqueue_Reconnect( sender );
          }
        }
      }

    /// <summary>
    /// 加入重新連線佇列並啟動重連 (鎖定下進行，與重連執行緒的取出及 Flag 確認一致)
    /// </summary>
    void Enqueue_Reconnect( ConnectionVM vm )
      {
      lock ( _reconnectQueue )
        {
        _reconnectQueue.Enqueue( vm );
        _reconnectStart = true;
        }
      }

    /// <summary>
    /// 更新採用啟動時嘗試連線
    /// </summary>
    void BeginRunConnections()
      {
      //使用AdmList及DriveListTemp處理連線,須注意Soap及DiskList傳遞之時間差，以免崩潰
      List<AdmVM>   admList = new List<AdmVM>();

      //Step1 - 註冊 Adm 回呼事件並取得 Drive Item。
      foreach ( ConnectionVM connVM in Connections )
        {
        if ( connVM.ConnType == ConnectionVM.ConnTypes.ADM )
          { //將各 ADM 物件 與 其 Drive項目 插入 Connections 集合中
          admList.Add( connVM as AdmVM );
          }
        }

      // ADMs were gathered into a separate list first, since inserting into Connections while
      // walking it would fail. Each ADM gets its handlers and Waiting status, then its drives are
      // inserted right below it in order: with the ADM at index 2 and two drives, they go to 3 and
      // 4.
      foreach ( AdmVM adm in admList )
        {
        adm.CommandAction = On_ConnVM_CommandAction;
        adm.OnConnectionBreak += On_ConnVM_ConnectionBreak;
        adm.Status = ConnectionVM.ConnStatus.Waiting;

        int      insertIndexOffset = 0;
        foreach ( DriveVM drive in adm.GetDriveList() )
          {
          int insertIndex = Connections.IndexOf( adm ) + ( ++insertIndexOffset );
          drive.Status = ConnectionVM.ConnStatus.Initialize;
          Connections.Insert( insertIndex, drive );
          drive.CommandAction = On_ConnVM_CommandAction;
          }
        }

      //Step2：啟動所有設定為啟動後連線的連線項目
      Task.Factory.StartNew(  () =>
                                   {
                                   // ADMs connect one after another on a background task; an item
                                   // removed from Connections or set to Abort in the meantime is
                                   // skipped.
                                   foreach ( AdmVM conn in admList )
                                    {
                                    if ( Connections.IndexOf( conn ) < 0 ||
                                         conn.Status == ConnectionVM.ConnStatus.Abort )
                                      continue;

                                    conn.StartConnect();

                                    // Drives start only when their ADM reports Connected after
                                    // StartConnect returns.
                                    if ( conn.Status == ConnectionVM.ConnStatus.Connected )
                                      {
                                      Task.Factory.StartNew( (  ) => {//使用不同 Thread 來執行 Drive 連線，以免 Adm 連線時被 WOW 阻擋
                                                                     foreach ( DriveVM drive in conn.GetDriveList() ) 
                                                                       { 
                                                                       // Each drive is reset to Null status; it mounts only
                                                                       // if auto mount is on and it is still listed.
                                                                       drive.Status = ConnectionVM.ConnStatus.Null;  
                                                                       if ( drive.IsAutoMount == true && Connections.IndexOf( drive ) >= 0 ) 
                                                                         drive.StartConnect();                           
                                                                       } 
                                                                     }
                                                      ); 
                                      }
                                    }
                                   }
                           );
      }

    /// <summary>
    /// Background loop that reconnects one queued item at a time by stopping and then starting it.
    /// When the queue drains, it clears the start flag under the lock and waits for new work or
    /// failures. Every failed item is then reported in one balloon, and its break count is reset.
    /// </summary>
    void BeginReconnectHandle()
      {
      Task.Factory.StartNew(  () =>
                               {
                               while ( true )
                                 {//判斷是否需要啟動等候重新連線的步驟
                                 // SpinUntil with no timeout keeps polling until an item is queued
                                 // or exit is set.
                                 SpinWait.SpinUntil(  () => {
                                                            return ( _reconnectStart || _reconnectExit );
                                                            }
                                                     );

                                 //檢查是否執行中跳出 While 迴圈結束 Task
                                 if ( _reconnectExit ) 
                                   break;

                                 //取出重新連線 ConnectionVM
                                 ConnectionVM vm;
                                 lock ( _reconnectQueue )
                                   vm = _reconnectQueue.Dequeue();
                                 if ( vm != null )
                                   {
                                   // The same stop-then-start pair that ReconnectConnection uses.
                                   vm.StopConnect();
                                   vm.StartConnect();
                                   }

                                 if ( _reconnectQueue.Count <= 0 )
                                   {//檢查是否所有重連項目完成，進行確認 Flag (鎖定下再確認，以免剛加入的項目被略過)
                                   lock ( _reconnectQueue )
                                     {
                                     if ( _reconnectQueue.Count <= 0 )
                                       _reconnectStart = false;
                                     }

                                   //檢查是否需要顯示連線中斷且無法連線的資訊
                                   SpinWait.SpinUntil(  () => { 
                                                            return ( _reconnectStart || _reconnectFailList.Count > 0  ); 
                                                            } 
                                                     );

                                   if ( _reconnectFailList.Count > 0 )
                                     {
                                     string tipText = string.Format( LanguageControl.GetString("str_wintray_reconnect_fail_tip") );
                                     lock ( _reconnectFailList )
                                       {
                                       foreach ( ConnectionVM vmFail in _reconnectFailList )
                                         {
                                         tipText = tipText + "\n" + vmFail.TitleName;
                                         // Resetting the count lets a later break start the retry
                                         // cycle from the beginning.
                                         vmFail.ConnectionBreakCount = 0; 
                                         }

                                       Show_BalloonTip( tipText, System.Windows.Forms.ToolTipIcon.Error );

                                       _reconnectFailList.Clear();
                                       }
                                     }
                                   }
                                 }
                               }
                       );
      }
    #endregion



    #region "Procedure Function..."
    /// <summary>
    /// Hands the existing titles to the wizard. On Finish it adds the new ADM, wires its handlers,
    /// selects it, connects in the background and saves it to the registry.
    /// </summary>
    void AddConnADM()
      {
        List<string> NameList = new List<string>();
        foreach (var connVM in this.Connections)
        {
            NameList.Add(connVM.TitleName);
        }
      AdmVM vm = new AdmVM();

         WizardResult result = Wizard.Show(this, new UI.Wizard.Page_CloudID_Ask("CmdKey_AddConnection_ADM", vm, NameList), false);

        if ( result == WizardResult.Finish )
          {
          this.Connections.Add( vm );
          vm.CommandAction = On_ConnVM_CommandAction;
          vm.OnConnectionBreak += On_ConnVM_ConnectionBreak;

          LB_Connections.SelectedItem = vm;

          //開始連線
          Task.Factory.StartNew( () =>
                                      {
                                      vm.StartConnect();
                                      }
                               );

          //保存網路上芳鄰－偏好連線項目
          RegMethod.SaveAdmConnection( vm );

          // The help panel opens only when this is the first item in the list.
          ShowHelpUI();
          }
      }

    /// <summary>
    /// Builds a drive item from the ADM's address and credentials, with a default serial name and
    /// the free drive letters. Without a saved password, the login page collects it. Otherwise it
    /// logs in, checks SFTP, and shows the map drive page when SFTP is OK or the user accepts the
    /// reported state.
    /// </summary>
    void AddConnDrive( AdmVM parentVM )
      {
      DriveVM vm = new DriveVM();
      WizardResult result = WizardResult.Cancel;
      vm.Address = parentVM.ADMAddress;
      vm.Username = parentVM.Username;
      vm.Password = parentVM.Password;

      vm.DriveName = Connections.GetDriveSerialNumberName();
      vm.DriveLetterList = Connections.GetAvailableDrives();

      if ( parentVM.Password == "" )
        {
        result = Wizard.Show( this, new UI.Wizard.Page_Login( "CmdKey_CreateDrive", parentVM, vm ), false );
        }
      else
        {
        //先登入 ADM
        bool isLogin = parentVM.LoginADM(  parentVM.Username, parentVM.Password );
        if ( isLogin == false )
          {
          MessageDialog.Show( this, MessageDialogButton.OK, LanguageControl.GetString("str_wizard_login_error"), null );
          return;
          }
        //確認 SFTP 狀態
        int     retRemotePort = 0;
        // CheckSFTP fills retRemotePort, which the drive uses on both paths that continue.
        AdmVM.SFtpStatus status = parentVM.CheckSFTP(  ref retRemotePort );

        if ( status == AdmVM.SFtpStatus.OK )
          {
          vm.RemotePort = retRemotePort;
          result = Wizard.Show( this, new UI.Wizard.Page_MapDrive ( parentVM, vm, null ), false );
          }
        else
          {
          bool isContinue =  parentVM.ShowSFTPServiceErrorState( status, retRemotePort );
          if ( isContinue == true )
            {
            vm.RemotePort = retRemotePort;
            result = Wizard.Show( this, new UI.Wizard.Page_MapDrive ( parentVM, vm, null ), false );
            }
          else
            return;
          }
        }

      if ( result == WizardResult.Finish )
        {
        parentVM.AddDrive( vm );
        vm.IsADMConnected = true;

        //把 Drive 實體放置在 Connections List
        int insertIndex = Connections.IndexOf( parentVM ) + 1;
        // Index + 1 places the new drive first under its ADM, above any older drives.
        Connections.Insert( insertIndex, vm );
        vm.CommandAction = On_ConnVM_CommandAction;

        LB_Connections.SelectedItem = vm;

        //開始連線
        Task.Factory.StartNew( () =>
                                    {
                                    // The drive opens only after a successful connect with
                                    // IsOpenWhenFinished set.
                                    bool isCreateDriveSucceed = vm.StartConnect();
                                    if ( isCreateDriveSucceed == true && vm.IsOpenWhenFinished == true )
                                      {//若連線成功且需要連線後開啟則進行開啟
                                      vm.Open();
                                      }
                                    }
                             );

        //保存網路上芳鄰－偏好連線項目
        RegMethod.SaveAdmConnection( parentVM );
        }
      }

    /// <summary>
    /// Picks the warning by item type: an ADM with drives warns that they go too, and a mounted
    /// drive warns about its mapping. On OK, an ADM's drives are unlinked, stopped and taken off
    /// the list, and then its registry entry is removed. A drive is removed from its parent and
    /// from the registry. The item itself is then unlinked and stopped in the background.
    /// </summary>
    void RemoveConnection( ConnectionVM vm )
      {
      MessageDialogResult result = MessageDialogResult.Cancel;

      string dialog_desc = @""; 

      if ( vm.ConnType == ConnectionVM.ConnTypes.ADM )
        {
        AdmVM admConn = vm as AdmVM;
        if ( admConn.GetDriveList().Count > 0 )
          dialog_desc = LanguageControl.GetString("str_remove_multi_warning");
        else
          dialog_desc = LanguageControl.GetString("str_remove_single_warning");
        }
      else
        {
        DriveVM drive = vm as DriveVM;
        if ( drive.Status == ConnectionVM.ConnStatus.Mounted )
          dialog_desc = LanguageControl.GetString("str_remove_drive_on_maping");
        else
          dialog_desc = LanguageControl.GetString("str_remove_single_warning");
        }

      result = MessageDialog.Show( this, dialog_desc, LanguageControl.GetString( "str_aec_title" ) );

      if ( result == MessageDialogResult.OK )
        {
        if ( vm.ConnType == ConnectionVM.ConnTypes.ADM )
          {//1.先把此 ADM 物件關閉所有 Drive
          AdmVM adm = vm as AdmVM;
          List<DriveVM> list = new List<DriveVM>();
          foreach ( DriveVM driveVm in adm.GetDriveList() )
            {
            driveVm.CommandAction = null;
            driveVm.StopConnect();
            list.Add( driveVm );
            Connections.Remove( driveVm );
            }
          // Drives are removed from the ADM only after the walk over GetDriveList, so that walk is
          // not changed midway.
          foreach ( DriveVM driveVm in list )
            {
            adm.RemoveDrive( driveVm );
            }

          //2.移除網路芳鄰並移除 Registry 中的連線
          RegMethod.RemoveAdmConnection( vm.TitleName );
          }
        else if ( vm.ConnType == ConnectionVM.ConnTypes.MapDrive )
          {
          DriveVM driveVm = vm as DriveVM;
          AdmVM   admVm = GetParentVM( driveVm );
          admVm.RemoveDrive( driveVm );
          RegMethod.RemoveDriveConnection( admVm, vm.TitleName );
          }

        // Clearing CommandAction before removal keeps the item from sending further commands to
        // this window.
        vm.CommandAction = null;
        Connections.Remove( vm );

        Task.Factory.StartNew( () =>
                                    {
                                    vm.StopConnect();
                                    }
                             );
        }
      }

    /// <summary>
    /// ADM edits are saved on OK. For a drive, the free letters plus its own letter are offered.
    /// With no remembered password the login page is shown; otherwise it logs in and shows the map
    /// page. On Finish the drive is run and the ADM saved.
    /// </summary>
    void EditConnection( ConnectionVM vm )
      {
      if ( vm.ConnType == ConnectionVM.ConnTypes.ADM )
        {
        Dlg_Adm_Edit dlg = new UI.Dialog.Dlg_Adm_Edit( vm as AdmVM );
        dlg.Owner = this;

        ButtonResult result = dlg.ShowBaseDialog();
        if ( result == ButtonResult.OK )
          {
          //有修改連線資料就保存
          RegMethod.SaveAdmConnection( vm as AdmVM );
          return;
          }
        }
      else if ( vm.ConnType == ConnectionVM.ConnTypes.MapDrive )
        {
        DriveVM drive = vm as DriveVM;
        AdmVM adm = GetParentVM( drive );

        drive.DriveLetterList = this.Connections.GetAvailableDrives();
        // The drive's own letter is added back so it stays selectable: free E: and G: plus its own
        // F: sort to E:, F:, G:.
        drive.DriveLetterList.Add(drive.DriveLetter + ":");
        drive.DriveLetterList.Sort();

        if ( adm.IsRememberPW == false )
          {
          WizardResult result = Wizard.Show( this, new UI.Wizard.Page_Login( "CmdKey_Edit", adm, drive ), false );
          if ( result == WizardResult.Finish )
            {
            //開始連線
            drive.CmdRun.Execute( null );
            RegMethod.SaveAdmConnection( adm );
            }
          }
        else
          {
          adm.LoginADM(  adm.Username, adm.Password );

          WizardResult result = Wizard.Show( this, new UI.Wizard.Page_MapDrive( adm, drive, "CmdKey_Edit" ), false );
          if ( result == WizardResult.Finish )
            {
            //開始連線
            drive.CmdRun.Execute( null );
            RegMethod.SaveAdmConnection( adm );
            }
          }
        }
      }

    /// <summary>
    /// Asks first only when CanReconnect is false; on OK it stops and restarts the item on a
    /// background task.
    /// </summary>
    void ReconnectConnection( ConnectionVM vm )
      {
      MessageDialogResult result = MessageDialogResult.OK;
      if ( vm.CanReconnect == false )
        result = MessageDialog.Show( this, LanguageControl.GetString( "str_ask_reconnect" ), null );

      if ( result == MessageDialogResult.OK )
        {
        Task.Factory.StartNew( () =>
                                    {
                                    vm.StopConnect();
                                    vm.StartConnect();
                                    }
                             );
        }
      }

    /// <summary>
    /// The background tip appears once; the registry flag is cleared after the first time.
    /// </summary>
    void ShowRunBackgroundTip()
      {
      bool isShowTip = RegMethod.GetRunBackgroundTipFlag();

      if ( isShowTip == true )
        {
        this.Show_BalloonTip( LanguageControl.GetString( "str_wintray_run_background_tip" ), System.Windows.Forms.ToolTipIcon.Info );
        RegMethod.SetRunBackgroundTipFlag( false );
        }
      }

    /// <summary>
    /// Asks each ADM in Connections whether it owns the drive; returns null when none does.
    /// </summary>
    AdmVM GetParentVM( DriveVM vm )
      {
      AdmVM parentVM = null;

      foreach ( ConnectionVM connVM in this.Connections )
        {
        if ( connVM.ConnType == ConnectionVM.ConnTypes.ADM )
          {
          AdmVM admVM = connVM as AdmVM;
          if ( admVM.IsSubDriveItem( vm ) == true  )
            {
            parentVM = admVM;
            break;
            }
          }
        }
      return ( parentVM );
      }

    /// <summary>
    /// Opens help only when the list holds exactly one item.
    /// </summary>
    void ShowHelpUI()
      {
      if ( Connections.Count == 1 )   
        { 
        this.On_BTN_Help_Click( null, null ); 
        } 
      }
    #endregion



    #region "Liveupdate"
    /// <summary>
    /// Starts LiveUpdate.exe from the executable's folder with the name, version, language and this
    /// window's class name; bActive adds -active. Any exception from starting it is caught, so the
    /// application carries on without the updater.
    /// </summary>
    void Launch_Live_Update( bool bActive )
    {
          string name = "";
          string ver  = "";
          string arg  = "";
          string cname = "";
          name = "EZ Connect";
          ver = RegMethod.Get_Current_Version();
          cname = CommFunction.Get_Window_ClassName( new WindowInteropHelper( this ).EnsureHandle() ); //利用 ComAPI 取得 ClassName (自動啟動時視窗尚未顯示，先建立 Handle)
          
          if ( bActive == true )
            {
            arg = String.Format( "-name \"{0}\" -ver {1} -lang {2} -classname \"{3}\" -active", name, ver, LangCtrl.CurrentLanguage.Name, cname );
            }
          else
            {
            arg = String.Format( "-name \"{0}\" -ver {1} -lang {2} -classname \"{3}\" ", name, ver, LangCtrl.CurrentLanguage.Name, cname );
            }
            
          try
          {
            string curpath = System.IO.Path.GetDirectoryName( Assembly.GetEntryAssembly().Location );
            Process.Start( curpath + @"\LiveUpdate.exe", arg );
          }
          catch
          {
            
          }             
      }
    #endregion
    }
  }
