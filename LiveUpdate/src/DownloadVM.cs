/*
 * Checks a server for a newer build of the app and downloads its patch, reporting progress and
 * results to a WPF view. DownloadUpdateInfo starts a BackgroundWorker that fetches a JSON file.
 * The JSON's URL comes from the current user's registry. When the worker finishes, the entry keyed
 * by AppName is parsed into NewestVer, NewestLink and NewestNote, and
 * Event_Download_Info_Completed is raised. DownloadUpdatePatch must follow a successful info
 * download, because it fetches NewestLink with a WebClient and then raises
 * Event_Download_Patch_Completed. Both stages report through the shared Progress property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using EvviVio.MVVM;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace LiveUpdate
{
  /// <summary>
  /// 下載更新檔的ViewModel
  /// </summary>
  public class DownloadVM : ViewModelBase
  {
    #region Private Members

    /// <summary>
    /// Worker for the info download; its handlers are attached in DownloadUpdateInfo, and the read
    /// loop polls it for cancellation.
    /// </summary>
    private BackgroundWorker _bwUpdateInfo = new BackgroundWorker();
    /// <summary>
    /// Downloads the patch file asynchronously; its progress and completion events feed Progress
    /// and Event_Download_Patch_Completed.
    /// </summary>
    private WebClient _dlPatch = new WebClient();

    // 下載更新檔完成的事件Handler
    public event EventHandler<DownloadEventArgs> Event_Download_Info_Completed;
    /// <summary>
    /// Raised with Fail if the patch download errors or is cancelled, otherwise with Success.
    /// </summary>
    public event EventHandler<DownloadEventArgs> Event_Download_Patch_Completed;

    private double _progress;
    /// <summary>
    /// Accumulates the raw JSON text chunk by chunk on the worker thread before it is copied into
    /// the result.
    /// </summary>
    private string _appUpdateJson;

    #endregion

    #region Public Members

    // 最新的版號
    public string NewestVer { get; set; }
    // Patch File URL
    public string NewestLink { get; set; }
    // 最新的Note
    public string NewestNote { get; set; }
    // 程式名稱 (App 的 -name)，更新資訊依此查詢
    public string AppName { get; set; }

    // 註冊檔的根目錄
    public const string REG_KEY_PATH = @"Software\DALTANIA\LiveUpdate";

    #endregion

    #region Properties

    /// <summary>
    /// Percentage shown by the view; it is set from the info worker thread and from the WebClient
    /// progress event, and each set raises PropertyChanged.
    /// </summary>
    public double Progress
    {
      get { return _progress; }
      set
      {
        _progress = value;
        OnPropertyChanged("Progress");
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// 開始下載更新檔
    /// </summary>
    public void DownloadUpdateInfo()
    {
      // Must be enabled before CancelAsync is called, or BackgroundWorker.CancelAsync throws
      // InvalidOperationException.
      _bwUpdateInfo.WorkerSupportsCancellation = true;

      _bwUpdateInfo.DoWork += new DoWorkEventHandler(DoDownloadUpdateInfo);
      _bwUpdateInfo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AfterDownloadUpdateInfo);

      // Returns immediately; the outcome arrives later through AfterDownloadUpdateInfo and
      // Event_Download_Info_Completed.
      _bwUpdateInfo.RunWorkerAsync();
    }

    /// <summary>
    /// 取消下載更新檔
    /// </summary>
    public void CancelDownloadUpdateInfo()
    {
      // Only requests cancellation; the worker sees it at the top of its next loop pass, after the
      // current read and a 100 ms sleep.
      if (_bwUpdateInfo.IsBusy)
        _bwUpdateInfo.CancelAsync();
    }

    /// <summary>
    /// 下載更新檔
    /// </summary>
    public void DownloadUpdatePatch(string patchFileName)
    {
      // Resets the bar, which the info download may have left at its own value.
      Progress = 0;

      _dlPatch.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadPatchCompleted);
      _dlPatch.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadPatchProgressChanged);

      // NewestLink is filled by AfterDownloadUpdateInfo and must hold an absolute URI; an empty or
      // relative value makes this constructor throw UriFormatException.
      Uri uriPatch = new Uri(NewestLink);

      _dlPatch.DownloadFileAsync(uriPatch, patchFileName);
    }

    /// <summary>
    /// 取消下載更新檔
    /// </summary>
    public void CancelDownloadUpdatePatch()
    {
      if (_dlPatch.IsBusy)
        _dlPatch.CancelAsync();
    }

    #endregion

    #region Callback and Handler

    /// <summary>
    /// Runs on the worker thread: it reads the response in 1024-char chunks, sleeping 100 ms before
    /// each chunk so cancellation can be checked, then hands the text and a success flag to
    /// AfterDownloadUpdateInfo through e.Result.
    /// </summary>
    private void DoDownloadUpdateInfo(object sender, DoWorkEventArgs e)
    {
      // 建立網路需求
      string _appUpdate = Get_Server_Path();
      WebResponse _response = null;
      Stream _resStream = null;
      StreamReader _sr = null;

      UpdateInfoResult updateInfoResult = new UpdateInfoResult();

      try
      {
        WebRequest wrGetURL = WebRequest.Create(_appUpdate);
        // 避免被誤認為 Chrome 的 Proxy
        wrGetURL.Proxy = null;
        _response = wrGetURL.GetResponse();
        _resStream = _response.GetResponseStream();

        _sr = new StreamReader(_resStream);

        {
          double rx = 0;

          // The loop ends when Read returns 0 at end of stream. Progress example: with
          // ContentLength 4096, each full 1024-char read adds 25.
          do
          {
            // 取消該Thred
            System.Threading.Thread.Sleep(100);
            if (_bwUpdateInfo.CancellationPending)
            {
              updateInfoResult.IsSuccess = false;
              // Setting e.Cancel makes RunWorkerCompleted report Cancelled, so
              // AfterDownloadUpdateInfo returns without raising any event.
              e.Cancel = true;
              break;
            }

            char[] chrBuf = new char[1024];
            rx = _sr.Read(chrBuf, 0, 1024);
            // Only the rx chars actually read are appended, because the last chunk is usually
            // shorter than the buffer.
            _appUpdateJson += new string(chrBuf, 0, (int)rx);
            // 沒有 Content-Length (-1) 時不計進度
            if (_response.ContentLength > 0)
              Progress += (rx / _response.ContentLength) * 100;
          } while (0 < rx);

          updateInfoResult.IsSuccess = true;
        }
      }
      catch (Exception)
      {
        // Any request or read failure ends here; text read so far is still copied into the result,
        // but it is ignored because IsSuccess is false.
        updateInfoResult.IsSuccess = false;
      }
      finally
      {
        if (_resStream != null)
          _resStream.Close();
        if (_response != null)
          _response.Close();
        if (_sr != null)
          _sr.Close();
      }

      // A null buffer, as when the request fails before any read, becomes an empty string.
      updateInfoResult.UpdateInfoJson = string.Copy(_appUpdateJson ?? "");

      // 下載結果更新
      e.Result = updateInfoResult;
    }

    /// <summary>
    /// Turns the worker's result into Event_Download_Info_Completed and, on success, fills the
    /// Newest properties from the entry named by AppName.
    /// </summary>
    private void AfterDownloadUpdateInfo(Object sender, RunWorkerCompletedEventArgs e)
    {
      DownloadEventArgs _event = new DownloadEventArgs();

      // 取消時
      if (e.Cancelled)
      {
        // Cancellation raises no event, so listeners hear nothing after CancelDownloadUpdateInfo.
        return;
      }

      // 發生錯誤 (有 Error 時不能讀 Result)
      UpdateInfoResult _ur = e.Error == null ? e.Result as UpdateInfoResult : null;

      // 沒有Result或不是Successful
      if (_ur == null || !_ur.IsSuccess)
      {
        _event.Result = DownloadVMResult.Fail;

        Event_Download_Info_Completed.Invoke(sender, _event);
        return;
      }

      try
      {
        {
          var jsonObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(_ur.UpdateInfoJson);
          // TryGetValue returns null for a missing key, and Convert.ToString turns null into an
          // empty string, so an absent app or field still ends as Success with empty values.
          object app = TryGetValue(jsonObject, AppName);
          NewestVer = Convert.ToString(TryGetValue(app, "version"));
          NewestLink = Convert.ToString(TryGetValue(app, "link"));

          var note = TryGetValue(app, "release_note") as JArray;
          NewestNote = "";

          if (note != null)
          {
            for (int i = 0; i < note.Count; ++i)
            {
              // Each note is followed by a newline, so notes "a" and "b" give "a", newline, "b",
              // newline.
              NewestNote += note[i] + "\n";
            }
          }

          _event.Result = DownloadVMResult.Success;
        }
      }
      catch (Exception)
      {
        // 更新資訊格式錯誤：以失敗通知
        _event.Result = DownloadVMResult.Fail;
      }

      Event_Download_Info_Completed.Invoke(sender, _event);
    }

    /// <summary>
    /// Carries only a Success or Fail outcome; it starts as Success, and the handlers overwrite it
    /// on failure.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
      public DownloadEventArgs()
      {
        Result = DownloadVMResult.Success;
      }

      public DownloadVMResult Result;
    }

    private void DownloadPatchProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
      Progress = e.ProgressPercentage;
    }

    private void DownloadPatchCompleted(object sender, AsyncCompletedEventArgs e)
    {
      DownloadEventArgs _event = new DownloadEventArgs();

      // Errors and cancellation are both reported as Fail, so listeners cannot tell them apart.
      if (e.Error != null || e.Cancelled)
      {
        _event.Result = DownloadVMResult.Fail;

        Event_Download_Patch_Completed.Invoke(sender, _event);
        return;
      }

      _event.Result = DownloadVMResult.Success;

      Event_Download_Patch_Completed.Invoke(sender, _event);
    }

    #endregion

    #region Helpers

    private string Get_Server_Path()
    {
      // CreateSubKey opens the key or creates it if it is absent, so a first run does not fail
      // here.
      RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_KEY_PATH);
      string ret = null;

      if (key != null)
      {
        string value = (string)key.GetValue("RD_LiveUpdate_Server", null);
        if (value != null)
          ret = string.Format("https://{0}/{1}", value, "update_app_win.json");
        else
          ret = "https://update.example/update_app_win.json";
      }

      key.Close();
      return ret;
    }


    /// <summary>
    /// Indexes dynamic JSON data by key; any exception, such as a missing dictionary key or null
    /// data, or a null value, yields defaultValue instead.
    /// </summary>
    private object TryGetValue(dynamic jsonData, string key, object defaultValue = null)
    {
      object value = null;

      try
      {
        value = jsonData[key];
        if (value == null) value = defaultValue;
      }
      catch (Exception)
      {
        return defaultValue;
      }

      return value;
    }
    #endregion
  }
}
