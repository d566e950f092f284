/*
 * Runs the update flow for the app named in App's arguments from a window that stays hidden until
 * a patch downloads. The constructor queues Check_Update on the dispatcher. An active check goes
 * through CheckUpdateDialog, and a background one waits for DownloadVM's info event; both then
 * reach Show_Update_Note. That method compares versions, asks the user, and downloads the patch to
 * the temp folder. On_Download_Patch_Completed closes the caller's window and starts the patch,
 * and every outcome the handlers see ends in _app.Shutdown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using EvviVio.MVVM.ViewModels;
using Utility;

namespace LiveUpdate
{
  /// <summary>
  /// 啟動視窗：不顯示，依 App 的參數檢查、下載並執行更新檔；只在下載時顯示進度
  /// </summary>
  public partial class MainWindow : Window
  {
    private const uint WM_CLOSE = 0x0010;

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// The constructor reads App's arguments at once, so Application.Current must be an App.
    /// </summary>
    private App _app = Application.Current as App;
    private DownloadVM _downloader = new DownloadVM();
    private string _patchFile;

    public MainWindow()
    {
      InitializeComponent();
      _downloader.AppName = _app.argName;
      DataContext = _downloader;
      // 視窗不顯示就沒有 Loaded：等訊息迴圈開始後再執行
      Dispatcher.BeginInvoke(new Action(Check_Update));
    }

    private void Check_Update()
    {
      LanguageControl langCtrl = new LanguageControl(false);
      if (_app.argLang != null)
        langCtrl.LoadLanguage(_app.argLang);

      if (_app.bActive)
      {
        // 主動檢查：顯示檢查進度，失敗時由對話框顯示錯誤
        CheckUpdateDialog dlg = new CheckUpdateDialog(_downloader);
        if (dlg.ShowBaseDialog() == ButtonResult.OK)
          Show_Update_Note();
        else
          _app.Shutdown();
      }
      else
      {
        // 背景檢查：不顯示任何畫面
        _downloader.Event_Download_Info_Completed += On_Download_Info_Completed;
        // The handler is attached before the download starts, so the completion cannot be missed.
        _downloader.DownloadUpdateInfo();
      }
    }

    private void On_Download_Info_Completed(object sender, DownloadVM.DownloadEventArgs e)
    {
      if (e.Result == DownloadVMResult.Success)
        Show_Update_Note();
      else
        _app.Shutdown();
    }

    private void Show_Update_Note()
    {
      Version newest, current;
      // Version compares part by part: NewestVer 1.2.10 against argVer 1.2.9 counts as newer,
      // although it sorts lower as text. An unparsable or missing version on either side counts as
      // no update.
      if (!Version.TryParse(_downloader.NewestVer, out newest) || !Version.TryParse(_app.argVer, out current) || newest <= current)
      {
        // 沒有新版本：主動檢查時告知
        if (_app.bActive)
          MessageBox.Show(LanguageControl.GetString("str_no_update"), _app.argName);
        _app.Shutdown();
        return;
      }

      UpdateNoteDialog dlg = new UpdateNoteDialog(_app.argName, _downloader.NewestVer, _downloader.NewestNote);
      if (dlg.ShowBaseDialog() != ButtonResult.OK)
      {
        _app.Shutdown();
        return;
      }

      // 下載更新檔到暫存目錄，顯示進度
      _patchFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(_downloader.NewestLink).LocalPath));
      // _patchFile keeps the link's last path segment: a link ending in /App/1.2.10/setup.exe
      // gives setup.exe in the temp folder.
      _downloader.Event_Download_Patch_Completed += On_Download_Patch_Completed;
      // The window appears only now, to show the download progress bound through DataContext.
      Show();
      _downloader.DownloadUpdatePatch(_patchFile);
    }

    private void On_Download_Patch_Completed(object sender, DownloadVM.DownloadEventArgs e)
    {
      if (e.Result == DownloadVMResult.Success)
      {
        // 先關閉呼叫者的視窗，再執行更新檔
        if (_app.argClassName != null)
        {
          // Matches the first top-level window of that class, whatever its title.
          IntPtr hwnd = FindWindow(_app.argClassName, null);
          if (hwnd != IntPtr.Zero)
            SendMessage(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }
        // SendMessage returns only after the target has handled WM_CLOSE, so the caller has
        // already been asked to close when the patch starts.
        Process.Start(_patchFile);
      }
      else
      {
        MessageBox.Show(LanguageControl.GetString("str_download_fail"), _app.argName);
      }
      _app.Shutdown();
    }
  }
}
