/*
 * Handles two jobs for a bridge gimmick. The first is the entity-holder handshake: before some
 * gimmick actions run, the code requests holdership of each entity that receives them, keeps the
 * pending request in the static holderChecks list, and runs the actions once every reply names the
 * local player. The second is the thumbnail pipeline. Download reservations (at most two active)
 * are saved to disk and recorded with a timestamp in the encrypted cache-ID file. Load
 * reservations (at most four active) read saved files back. The bytes become textures that are
 * fitted to a mesh or sprite, keeping the texture's aspect ratio.
 */
using Delta.Core;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.VtClient.Gimmick.PDF;
using Delta.VtClient.Gimmick.Thumbnail;
using IwSdk;
using IwSdk.Common;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using Paroxe.PdfRenderer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Delta.VtClient.Gimmick
{
  public partial class IW_BridgeGimmick : MonoBehaviour
  {
    /// <summary>
    /// Gathers the entity IDs of every receiver of a holder-needing action into check.Holder,
    /// skipping ID 0 and duplicates. It requests holdership of each one and queues the check so
    /// that RecieveHolder can resolve it. A check with no entities is never queued, so its actions
    /// are not run here.
    /// </summary>
    private void SendHolder(
      IW_BridgeGimmick.GimmickHolderCheck check,
      IW_GimmickActionCluster[] actions)
    {
      foreach (IW_GimmickActionCluster action in actions)
      {
        if (action.NeedHolder)
        {
          foreach (GameObject gameObject in action.GetReceiver())
          {
            IW_GimmickSynchronize gimmickSynchronize = IW_BridgeGimmick.GetGimmickSynchronize(gameObject);
            if ((bool) gimmickSynchronize && gimmickSynchronize.EntityID > 0UL && !check.Holder.Contains(gimmickSynchronize.EntityID))
              check.Holder.Add(gimmickSynchronize.EntityID);
          }
        }
      }
      if (check.Holder.Count > 0)
      {
        check.Holder.ForEach(h => IWClient.Instance.SetEntityHolder(h));
        IW_BridgeGimmick.holderChecks.Add(check);
      }
      else
        IWLog.Warning("Check Holder Error: " + check.Gimmick.gameObject?.ToString(), 4294967296UL);
    }

    /// <summary>
    /// Resolves pending checks from one holder reply. If the local player won the entity, the ID
    /// leaves the check, and an emptied check is run. If another nonzero holder won, the check is
    /// dropped without running. A holder_eid of 0 leaves the check pending.
    /// </summary>
    public void RecieveHolder(ulong server_eid, ulong holder_eid)
    {
      IW_GimmickSynchronize.GetSynchronizeByEntityID(server_eid);
      // Finished checks are collected first and removed afterwards, because holderChecks is being
      // enumerated in this loop and cannot be changed inside it.
      List<IW_BridgeGimmick.GimmickHolderCheck> gimmickHolderCheckList = new List<IW_BridgeGimmick.GimmickHolderCheck>();
      foreach (IW_BridgeGimmick.GimmickHolderCheck holderCheck in IW_BridgeGimmick.holderChecks)
      {
        if (holderCheck.Holder.Contains(server_eid))
        {
          if (holder_eid == IWClient.Instance.PlayerEntityID)
          {
            holderCheck.Holder.Remove(server_eid);
            if (holderCheck.Holder.Count == 0)
              gimmickHolderCheckList.Add(holderCheck);
          }
          else if (holder_eid != 0UL)
            gimmickHolderCheckList.Add(holderCheck);
        }
      }
      if (gimmickHolderCheckList.Count > 0)
      {
        gimmickHolderCheckList.ForEach(d =>
        {
          IW_BridgeGimmick.holderChecks.Remove(d);
          // Only checks whose every entity went to the local player reach ExecuteActions; checks
          // lost to another player are just discarded.
          if (d.Holder.Count != 0)
            return;
          this.ExecuteActions(d.Gimmick, d.Action);
        });
      }
      // The reply is also stored on the synchronize component, whether or not any pending check
      // referred to this entity.
      IW_GimmickSynchronize synchronizeByEntityId2 = IW_GimmickSynchronize.GetSynchronizeByEntityID(server_eid);
      if ((bool) synchronizeByEntityId2)
      {
        Debug.Log(">. set Holder Id: " + holder_eid.ToString() + " server_eid:" + server_eid.ToString() + " obj:" + synchronizeByEntityId2.gameObject.name);
        synchronizeByEntityId2.HolderID = holder_eid;
      }
      else
        IWLog.Warning("RecieveHolder Missing: " + server_eid.ToString(), 4294967296UL);
    }

    private bool IsHolderSelf(IW_GimmickSynchronize sync)
    {
      // With IWClient.isWorldCheck set, every sync counts as self-held, even a null one.
      return IWClient.isWorldCheck || (bool) sync && sync.HolderID == IWClient.Instance.PlayerEntityID;
    }

    private void SetHolder(IW_GimmickSynchronize sync)
    {
      // Holdership is requested only when the sync and the local avatar both exist and the avatar
      // is nearer than IWClient.FarDistance; otherwise the call does nothing.
      if (!(bool) sync || !(bool) SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar || IWClient.ComputeNearcastDistance(SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.transform.position, sync.transform.position) >= IWClient.FarDistance)
        return;
      IWClient.Instance.SetEntityHolder(sync.EntityID);
    }

    private void ReleaseHolder(IW_GimmickSynchronize sync)
    {
      if (!(bool) sync)
        return;
      IWClient.Instance.ReleaseHolder(sync.EntityID);
    }

    /// <summary>
    /// Picks the synchronize component that carries entity state. When an object has several, the
    /// first one that is not an IW_HolderSynchronize wins. If all of them are holder synchronizers,
    /// the loop finds nothing and null is returned. With one or no component, that component or
    /// null is returned.
    /// </summary>
    public static IW_GimmickSynchronize GetGimmickSynchronize(GameObject obj)
    {
      if ((bool) obj)
      {
        IW_GimmickSynchronize[] components = obj.GetComponents<IW_GimmickSynchronize>();
        if (components.Length > 1)
        {
          foreach (IW_GimmickSynchronize gimmickSynchronize in components)
          {
            if (!(gimmickSynchronize is IW_HolderSynchronize))
              return gimmickSynchronize;
          }
        }
        else
          return components.FirstOrDefault<IW_GimmickSynchronize>();
      }
      return null;
    }

    public List<IW_Thumbnail> WorldThumbnails => this.worldThumnails_;

    public ThumbnailOnOffManager GetThumbnailOnOffManager() => this.thumbnailOnOffManager_;

    public ThumbnailTextureManager GetThumbnailTextureManager()
    {
      return this.thumbnailTextureManager_;
    }

    public static void DeleteThumbnailCacheFolder()
    {
      ThreadFileLoaderManager.DeleteCacheFolder(IW_BridgeGimmick.GetThumbnailFilePath());
    }

    /// <summary>
    /// Fixed at 20 for every instance; nothing in the code shown here changes it.
    /// </summary>
    public float GetDefaultOperatingDistance => 20f;

    /// <summary>
    /// Lazily creates the thumbnail managers, so repeated calls keep existing state. The cache-ID
    /// table is read from the encrypted file in the thumbnail folder, decrypted and parsed as UTF-8
    /// JSON. A missing, empty or undecryptable file leaves the table empty.
    /// </summary>
    private void AwakeThumbnail()
    {
      if (this.thumbnailCacheIdManager_ == null)
      {
        this.thumbnailCacheIdManager_ = new PDFCacheIDManager();
        byte[] bytes = SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().BlockLoad("THUMBNAILCHACHE.bin", IW_BridgeGimmick.GetThumbnailFilePath());
        if (bytes != null && bytes.Length != 0)
        {
          byte[] source = IW_CryptManager.Decrypt(bytes, IW_BridgeGimmick.PDF_ID_IVVEC, Encoding.ASCII.GetBytes(IW_BridgeGimmick.PDF_ID_KEY));
          if (source != null)
          {
            string str = Encoding.UTF8.GetString(source);
            this.thumbnailCacheIdManager_.JsonToDicsionary(str);
          }
        }
        // Runs even when no file was loaded, so the table's save/load date is synchronised either
        // way.
        this.thumbnailCacheIdManager_.SynchroSaveLoadDate();
      }
      if (this.thumbnailOnOffManager_ == null)
        this.thumbnailOnOffManager_ = this.gameObject.AddComponent<ThumbnailOnOffManager>();
      if (this.thumbnailTextureManager_ == null)
        this.thumbnailTextureManager_ = this.gameObject.AddComponent<ThumbnailTextureManager>();
      if (this.thumbnailLossyScales_ != null)
        return;
      this.thumbnailLossyScales_ = new Dictionary<IW_Thumbnail, IW_BridgeGimmick.ThumbnailScale>();
    }

    /// <summary>
    /// Saves the cache-ID table only when it has changes and no save is already running. Encryption
    /// runs asynchronously and ends in IDEncryptedThumbnail, which starts the file save. SaveFlag
    /// blocks a second save until ThumbnailIDSaveDelegate or an encryption failure clears it.
    /// </summary>
    private void CheckThumbnail()
    {
      if (this.thumbnailCacheIdManager_.SaveFlag || !this.thumbnailCacheIdManager_.IsModifiedData())
        return;
      string json = this.thumbnailCacheIdManager_.DictionaryToJson();
      byte[] bytes = Encoding.ASCII.GetBytes(IW_BridgeGimmick.PDF_ID_KEY);
      SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().GetCryptManager().StartEncrypt(Encoding.UTF8.GetBytes(json), bytes, IW_BridgeGimmick.PDF_ID_IVVEC, new CryptWorker.HookDelegate(this.IDEncryptedThumbnail), null, null);
      // The table is marked synchronised as soon as the save starts, so later edits show up as new
      // modifications for the next save.
      this.thumbnailCacheIdManager_.SynchroSaveLoadDate();
      this.thumbnailCacheIdManager_.SaveFlag = true;
    }

    public void ExitThumbnail()
    {
      this.thumbnailTextureManager_.Clear();
      this.thumbnailOnOffManager_.Clear();
    }

    /// <summary>
    /// Called when encryption finishes. Non-empty output is written to the cache-ID file; empty or
    /// null output clears SaveFlag so that a later call to CheckThumbnail can try again.
    /// </summary>
    public void IDEncryptedThumbnail(byte[] result, CallbackContext contextt)
    {
      if (result != null && result.Length != 0)
      {
        SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartSave("THUMBNAILCHACHE.bin", IW_BridgeGimmick.GetThumbnailFilePath(), result, new ThreadFileLoader.DoneDelegate(this.ThumbnailIDSaveDelegate), null);
      }
      else
      {
        this.thumbnailCacheIdManager_.SaveFlag = false;
        Debug.LogError("ID符号化に失敗");
      }
    }

    public void ThumbnailIDSaveDelegate(
      string fileName,
      string filePath,
      byte[] result,
      ThreadFileLoader.Reason reason,
      ulong seqId,
      CallbackContext context)
    {
      // SaveFlag is cleared whatever the save reason was; a failed write is not retried until the
      // table is modified again.
      if (this.thumbnailCacheIdManager_ == null)
        return;
      this.thumbnailCacheIdManager_.SaveFlag = false;
    }

    /// <summary>
    /// Appends a disk-load request to the end of the load queue; WatchNewThumbnailLoading starts it
    /// when there is a free slot.
    /// </summary>
    public IW_BridgeGimmick.LoadingCachedThumbnail AddLoadReserve(
      string fileName,
      IW_BridgeGimmick.FinishExecute finish)
    {
      IW_BridgeGimmick.LoadingCachedThumbnail cachedThumbnail = new IW_BridgeGimmick.LoadingCachedThumbnail();
      cachedThumbnail.fileName_ = fileName;
      cachedThumbnail.finish_ = finish;
      this.loadReserveNewThumbnail_.Add(cachedThumbnail);
      return cachedThumbnail;
    }

    /// <summary>
    /// Shows a thumbnail in one of three ways. A texture already in the texture manager is applied
    /// at once, and its count goes up. A file that is queued or downloading gets this thumbnail as
    /// its download owner. Otherwise a disk load is found or queued, and this thumbnail is shown
    /// when it ends. A thumbnail with an empty file name is ignored when showing.
    /// </summary>
    public void DisplayThumbnail(IW_Thumbnail thumbnail, bool isDisp)
    {
      if (isDisp)
      {
        if (string.IsNullOrEmpty(thumbnail.ThumbnailFileName))
          return;
        bool isNative;
        Texture2D newTex = this.thumbnailTextureManager_.IncrementIfFind(thumbnail.ThumbnailFileName, ThumbnailTextureManager.TexturePosition.DeleteType.Countdown, out isNative);
        if (newTex == null)
        {
          IW_BridgeGimmick.ThumbnailWebDownloadReserve webDownloadReserve = this.SearchDownloadingNewThumbnail(thumbnail.ThumbnailFileName);
          if (webDownloadReserve != null)
          {
            // Only one owner is kept per download, so a later request for the same file replaces
            // the earlier thumbnail as the one shown after download.
            webDownloadReserve.downloadOwner_ = thumbnail;
            return;
          }
          IW_BridgeGimmick.LoadingCachedThumbnail thumbnailLoading = this.SearchMediaLoadingNewThumbnail(thumbnail.ThumbnailFileName);
          if (thumbnailLoading == null)
            thumbnailLoading = this.AddLoadReserve(thumbnail.ThumbnailFileName, new IW_BridgeGimmick.FinishExecute_LoadEnd(thumbnail));
          // Reusing an existing load reservation keeps its original finish callback and only
          // changes the thumbnail to show.
          thumbnailLoading.loadEndDisplayThumbnail_ = thumbnail;
        }
        else
          this.ApplyThumbnailRenderer(newTex, thumbnail, isNative);
      }
      else
        this.HideThumbnailMesh(thumbnail);
    }

    /// <summary>
    /// Forces a fresh download for the first world thumbnail whose gimmick name matches, ignoring
    /// cached dates. Its file name is switched to the one derived from the URL right away, before
    /// the download finishes.
    /// </summary>
    public void RedownloadThumbnail(string url, string gimmickName)
    {
      foreach (IW_Thumbnail worldThumnail in this.worldThumnails_)
      {
        if (worldThumnail.GimmickName == gimmickName)
        {
          string filenameSection;
          uint utime;
          PDFOverrideURLtoFileName(url, out filenameSection, out utime);
          this.AddNewThumbnailDownloadURL(url, filenameSection, utime, true, new IW_BridgeGimmick.FinishExecute_Reload());
          worldThumnail.ThumbnailFileName = filenameSection;
          break;
        }
      }
    }

    /// <summary>
    /// Hides the mesh, removes the object from on/off management and clears the file name, so a
    /// later DisplayThumbnail(true) does nothing until a new name is set.
    /// </summary>
    public void ResetThumbnail(IW_Thumbnail thumbnail)
    {
      if (thumbnail == null)
        return;
      this.HideThumbnailMesh(thumbnail);
      this.thumbnailOnOffManager_.ThumbnailUnManageOnOff(thumbnail.gameObject, true);
      thumbnail.ThumbnailFileName = string.Empty;
    }

    public static string GetThumbnailFilePath() => Application.persistentDataPath + "/Thumbnail/";

    /// <summary>
    /// Queues a download when ignoreDate is set, when the file has no cache entry, or when the
    /// cached time is older. For example, cached 100 with utime 150 queues the file, but utime 100
    /// does not. It returns true only if the file was queued; exceptions are logged and give false.
    /// </summary>
    public bool AddNewThumbnailDownloadURL(
      string url,
      string filenameSection,
      uint utime,
      bool ignoreDate = false,
      IW_BridgeGimmick.FinishExecute finish = null)
    {
      bool flag = false;
      try
      {
        PDFCacheDictionaryData cacheDictionaryData = this.thumbnailCacheIdManager_.SearchData(filenameSection);
        if (ignoreDate || cacheDictionaryData == null || cacheDictionaryData.unixTime_ < utime)
        {
          this.downloadNewThumbnailReserveList_.Add(new IW_BridgeGimmick.ThumbnailWebDownloadReserve(url, filenameSection, utime, finish));
          Debug.Log("NewThumnail : DownloadRegist");
          flag = true;
        }
      }
      catch (Exception ex)
      {
        Debug.LogError("AddThumbnailDownloadURL : Error : " + ex.ToString());
      }
      return flag;
    }

    /// <summary>
    /// Each call starts at most one download, and only while fewer than two are active. It takes
    /// the head of the queue, which the search methods move prioritised files to, and creates the
    /// thumbnail folder if it is missing.
    /// </summary>
    private void WatchNewThumbnailDownload()
    {
      if (this.downloadNewThumbnailReserveList_.Count == 0 || this.currentNewThumbnailDownloadingList_.Count >= 2)
        return;
      IW_BridgeGimmick.ThumbnailWebDownloadReserve downloadingList = this.downloadNewThumbnailReserveList_[0];
      this.currentNewThumbnailDownloadingList_.Add(downloadingList);
      this.downloadNewThumbnailReserveList_.RemoveAt(0);
      string filePath = IW_BridgeGimmick.GetThumbnailFilePath();
      if (!Directory.Exists(filePath))
        Directory.CreateDirectory(filePath);
      this.StartCoroutine(this.NewThumbnailDownloadCoroutine__(downloadingList));
    }

    /// <summary>
    /// Finds a download for the file. A queued match is moved to the front so it starts next;
    /// otherwise an active download is searched. Queued entries take precedence, and null means
    /// neither list has the file.
    /// </summary>
    private IW_BridgeGimmick.ThumbnailWebDownloadReserve SearchDownloadingNewThumbnail(
      string fileName)
    {
      IW_BridgeGimmick.ThumbnailWebDownloadReserve downloadingNewThumbnail = null;
      foreach (IW_BridgeGimmick.ThumbnailWebDownloadReserve downloadNewThumbnailReserve in this.downloadNewThumbnailReserveList_)
      {
        if (downloadNewThumbnailReserve.fileName_ == fileName)
        {
          downloadingNewThumbnail = downloadNewThumbnailReserve;
          break;
        }
      }
      if (downloadingNewThumbnail != null)
      {
        this.downloadNewThumbnailReserveList_.Remove(downloadingNewThumbnail);
        this.downloadNewThumbnailReserveList_.Insert(0, downloadingNewThumbnail);
        return downloadingNewThumbnail;
      }
      foreach (IW_BridgeGimmick.ThumbnailWebDownloadReserve currentNewThumbnailDownloading in this.currentNewThumbnailDownloadingList_)
      {
        if (currentNewThumbnailDownloading.fileName_ == fileName)
          return currentNewThumbnailDownloading;
      }
      return null;
    }

    /// <summary>
    /// Polls the web request once per frame until it is done. A failed request is removed from the
    /// active list here. A successful one stays active until NewThumbnailSaveDoneDelegate__ runs,
    /// so the download slot remains taken while the file is written.
    /// </summary>
    private IEnumerator NewThumbnailDownloadCoroutine__(
      IW_BridgeGimmick.ThumbnailWebDownloadReserve downTarget)
    {
      string fullURL = downTarget.fullURL_;
      bool isCanceled = false;
      using (PDFWebRequest www = new PDFWebRequest(fullURL))
      {
        www.SendWebRequest();
        Debug.Log("Downloading thumbnail... " + fullURL);
        while (!www.isDone)
        {
          yield return null;
          if (isCanceled)
            break;
        }
        // Any error text, an unfinished request or a cancel counts as failure; nothing is saved
        // and the reservation is not re-queued.
        if (www == null || !string.IsNullOrEmpty(www.error) || !www.isDone || isCanceled)
        {
          Debug.LogError("Thumbnail download Error:" + www.error);
          this.currentNewThumbnailDownloadingList_.Remove(downTarget);
        }
        else
        {
          IW_BridgeGimmick.ThumbnailSaveTaskContext context = new IW_BridgeGimmick.ThumbnailSaveTaskContext();
          context.fileName_ = downTarget.fileName_;
          context.unixTime_ = downTarget.unixTime_;
          context.webDownloadReserve_ = downTarget;
          context.savedByte_ = www.bytes;
          context.finish_ = downTarget.finishExecute_;
          SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartSave(downTarget.fileName_, IW_BridgeGimmick.GetThumbnailFilePath(), www.bytes, new ThreadFileLoader.DoneDelegate(this.NewThumbnailSaveDoneDelegate__), context);
        }
      }
    }

    /// <summary>
    /// After the downloaded bytes are written, the file name and its time are recorded in the
    /// cache-ID table, marking it modified for the next CheckThumbnail. The finish callback and the
    /// direct display run only while the client is in a room. The active-list slot is freed
    /// whatever the result.
    /// </summary>
    public void NewThumbnailSaveDoneDelegate__(
      string fileName,
      string filePath,
      byte[] result,
      ThreadFileLoader.Reason reason,
      ulong seqId,
      CallbackContext context)
    {
      IW_BridgeGimmick.ThumbnailSaveTaskContext context1 = (IW_BridgeGimmick.ThumbnailSaveTaskContext) context;
      if (reason == ThreadFileLoader.Reason.Success)
      {
        this.thumbnailCacheIdManager_.SetFileName(context1.fileName_, context1.unixTime_);
        if (IWClient.Instance.inRoom)
        {
          if (context1.finish_ != null)
            context1.finish_.Exec(this, context1.savedByte_, context1.fileName_);
          if (context1.webDownloadReserve_.downloadOwner_ != null)
          {
            Debug.Log("ダウンロード後即表示");
            this.MakeAndRegistNewThumbnailTexture(context1.savedByte_, context1.webDownloadReserve_.downloadOwner_);
          }
        }
      }
      else
        Debug.LogError("サムネイル保存失敗 : " + reason.ToString());
      this.currentNewThumbnailDownloadingList_.Remove(context1.webDownloadReserve_);
      // Dropping the byte array lets the downloaded data be collected even though the context
      // object may still be referenced.
      context1.savedByte_ = null;
    }

    /// <summary>
    /// Each call starts at most one disk load, and only while fewer than four are active; the head
    /// of the queue is moved into the active list before the threaded load begins.
    /// </summary>
    private void WatchNewThumbnailLoading()
    {
      if (this.loadReserveNewThumbnail_.Count == 0 || this.nowLoadingNewThumbnail_.Count >= 4)
        return;
      IW_BridgeGimmick.LoadingCachedThumbnail loadingCachedThumbnail = this.loadReserveNewThumbnail_[0];
      this.nowLoadingNewThumbnail_.Add(loadingCachedThumbnail);
      this.loadReserveNewThumbnail_.RemoveAt(0);
      IW_BridgeGimmick.ThumbnailLoadTaskContext context = new IW_BridgeGimmick.ThumbnailLoadTaskContext();
      context.loading_ = loadingCachedThumbnail;
      SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartLoad(loadingCachedThumbnail.fileName_, IW_BridgeGimmick.GetThumbnailFilePath(), new ThreadFileLoader.DoneDelegate(this.NewThumbnailLoaded), context);
    }

    /// <summary>
    /// Handles the end of a disk load. Non-empty data runs the finish callback, then builds and
    /// shows the texture for the waiting thumbnail if there is one. A missing file is downloaded
    /// again only when a thumbnail is waiting to be shown. Other failures and empty data are logged
    /// only.
    /// </summary>
    private void NewThumbnailLoaded(
      string fileName,
      string filePath,
      byte[] result,
      ThreadFileLoader.Reason reason,
      ulong seqId,
      CallbackContext context)
    {
      IW_BridgeGimmick.ThumbnailLoadTaskContext context1 = (IW_BridgeGimmick.ThumbnailLoadTaskContext) context;
      // The slot is freed before any branch, so loads that fail still make room for the next
      // queued load.
      if (this.nowLoadingNewThumbnail_.Contains(context1.loading_))
        this.nowLoadingNewThumbnail_.Remove(context1.loading_);
      if (reason == ThreadFileLoader.Reason.Success)
      {
        if (result != null && result.Length != 0)
        {
          IW_BridgeGimmick.FinishExecute finish = context1.loading_.finish_;
          if (finish != null)
            finish.Exec(this, result, context1.loading_.fileName_);
          if (context1.loading_.loadEndDisplayThumbnail_ == null)
            return;
          this.MakeAndRegistNewThumbnailTexture(result, context1.loading_.loadEndDisplayThumbnail_);
          return;
        }
        Debug.LogError("ThumbnailLoad fail. " + reason.ToString() + "   File = " + fileName);
      }
      else if (reason == ThreadFileLoader.Reason.NotExist)
      {
        if (context1.loading_.loadEndDisplayThumbnail_ == null)
          return;
        Debug.LogError("ユーザーが消したので再ダウン");
        IW_Thumbnail loadEndDisplayThumbnail = context1.loading_.loadEndDisplayThumbnail_;
        // ignoreDate is true because the cache table still lists this file as current, so a date
        // check would skip the download. No finish callback is attached to this re-download.
        if (!this.AddNewThumbnailDownloadURL(loadEndDisplayThumbnail.ThumbnailURL, loadEndDisplayThumbnail.ThumbnailFileName, loadEndDisplayThumbnail.ThumbnailUnixTime, true))
          return;
        IW_BridgeGimmick.ThumbnailWebDownloadReserve searchDownloading = this.SearchDownloadingNewThumbnail(loadEndDisplayThumbnail.ThumbnailFileName);
        if (searchDownloading == null)
          return;
        // Naming the waiting thumbnail as the download owner makes NewThumbnailSaveDoneDelegate__
        // show it as soon as the file is saved.
        searchDownloading.downloadOwner_ = loadEndDisplayThumbnail;
      }
      else
        Debug.LogError("ThumbnailLoad fail. " + reason.ToString() + "   File = " + fileName);
    }

    /// <summary>
    /// Same search pattern as SearchDownloadingNewThumbnail, applied to the load queue and the
    /// active loads.
    /// </summary>
    private IW_BridgeGimmick.LoadingCachedThumbnail SearchMediaLoadingNewThumbnail(string fileName)
    {
      IW_BridgeGimmick.LoadingCachedThumbnail cachedThumbnail1 = null;
      foreach (IW_BridgeGimmick.LoadingCachedThumbnail cachedThumbnail2 in this.loadReserveNewThumbnail_)
      {
        if (cachedThumbnail2.fileName_ == fileName)
        {
          cachedThumbnail1 = cachedThumbnail2;
          break;
        }
      }
      if (cachedThumbnail1 != null)
      {
        this.loadReserveNewThumbnail_.Remove(cachedThumbnail1);
        this.loadReserveNewThumbnail_.Insert(0, cachedThumbnail1);
        return cachedThumbnail1;
      }
      foreach (IW_BridgeGimmick.LoadingCachedThumbnail cachedThumbnail3 in this.nowLoadingNewThumbnail_)
      {
        if (cachedThumbnail3.fileName_ == fileName)
          return cachedThumbnail3;
      }
      return null;
    }

    /// <summary>
    /// Header types 1 and 5 from IsDDSHeader go to MakeDDSTexture, with the last argument true only
    /// for type 5, and mark the result native. Any other data is decoded by
    /// ImageConversion.LoadImage, which resizes the 1×1 placeholder to the image.
    /// </summary>
    private Texture2D MakeTexture(byte[] result, out bool isNative)
    {
      Texture2D texture2D1 = null;
      isNative = false;
      int width;
      int height;
      int headerType = TextureUtility.IsDDSHeader(result, out width, out height);
      switch (headerType)
      {
        case 1:
        case 5:
          texture2D1 = TextureUtility.MakeDDSTexture(result, width, height, headerType == 5);
          isNative = true;
          break;
        default:
          Texture2D texture2D2 = new Texture2D(1, 1, TextureFormat.RGBA32, false);
          ImageConversion.LoadImage(texture2D2, result);
          texture2D2.filterMode = FilterMode.Bilinear;
          texture2D2.anisoLevel = 1;
          texture2D1 = texture2D2;
          break;
      }
      return texture2D1;
    }

    /// <summary>
    /// The texture is applied first and then registered in the texture manager under the
    /// thumbnail's file name with countdown deletion. This lets later DisplayThumbnail calls find
    /// it through IncrementIfFind instead of loading it again.
    /// </summary>
    private void MakeAndRegistNewThumbnailTexture(byte[] result, IW_Thumbnail loading)
    {
      bool isNative;
      Texture2D texture2D = this.MakeTexture(result, out isNative);
      if (loading == null)
        return;
      this.ApplyThumbnailRenderer(texture2D, loading, isNative);
      this.thumbnailTextureManager_.RegistImmidiate(texture2D, loading.ThumbnailFileName, ThumbnailTextureManager.TexturePosition.DeleteType.Countdown, isNative);
    }

    /// <summary>
    /// Puts the texture on the display mesh, or else on the display sprite, and activates the
    /// thumbnail object if it is inactive. Native textures get a Y scale of -1 to flip them
    /// vertically.
    /// </summary>
    public void ApplyTexture(Texture2D newTex, IW_Thumbnail thumbnail, bool isNative)
    {
      if (thumbnail.DisplayMesh != null)
      {
        string textureName = thumbnail.DisplayMeshTextureName;
        // A named texture property is used only when the material has it; otherwise mainTexture is
        // set.
        if (textureName != "" && thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.HasProperty(textureName))
        {
          thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.SetTexture(textureName, newTex);
          if (isNative)
            thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1f, -1f);
          else
            thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1f, 1f);
        }
        else
        {
          thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.mainTexture = newTex;
          if (isNative)
            thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1f, -1f);
          else
            thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1f, 1f);
        }
        // The inverse of the parent's world scale turns a wanted world size into a localScale; a
        // zero axis stays 0 instead of dividing by zero.
        Vector3 vector3 = thumbnail.DisplayMesh.transform.parent == null ? Vector3.one : thumbnail.DisplayMesh.transform.parent.lossyScale;
        Vector3 vec = new Vector3(vector3.x == 0f ? 0f : 1f / vector3.x, vector3.y == 0f ? 0f : 1f / vector3.y, vector3.z == 0f ? 0f : 1f / vector3.z);
        // Only the first application records the parent's lossy scale, so later calls can tell
        // whether the parent has been rescaled since then.
        if (!this.thumbnailLossyScales_.ContainsKey(thumbnail))
        {
          this.thumbnailLossyScales_.Add(thumbnail, new IW_BridgeGimmick.ThumbnailScale());
          if (thumbnail.DisplayMesh.transform.lossyScale == thumbnail.InitLossyScale)
          {
            // The aspect rate is the shorter side over the longer side, applied to the shorter
            // axis. A 200×100 texture gives (1, 0.5, 1), 100×200 gives (0.5, 1, 1), and a square
            // gives (1, 1, 1).
            float num = newTex.height > newTex.width ? (float) newTex.width / (float) newTex.height : (float) newTex.height / (float) newTex.width;
            Vector3 vector3_1 = newTex.height > newTex.width ? new Vector3(num, 1f, 1f) : new Vector3(1f, num, 1f);
            // The world size becomes rate times InitLossyScale. Example: InitLossyScale (4, 2, 1),
            // parent (2, 2, 1) and a 200×100 texture give a localScale of (2, 0.5, 1), which is
            // (4, 1, 1) in world space.
            thumbnail.DisplayMesh.transform.localScale = new Vector3(vector3_1.x * thumbnail.InitLossyScale.x * vec.x, vector3_1.y * thumbnail.InitLossyScale.y * vec.y, vector3_1.z * thumbnail.InitLossyScale.z * vec.z);
            this.thumbnailLossyScales_[thumbnail].curRateScale = vector3_1;
          }
          else
          {
            float num = newTex.height > newTex.width ? (float) newTex.width / (float) newTex.height : (float) newTex.height / (float) newTex.width;
            // When the mesh's world scale no longer matches InitLossyScale, the bare rate is used
            // as the local scale, without the initial size.
            thumbnail.DisplayMesh.transform.localScale = newTex.height > newTex.width ? new Vector3(num, 1f, 1f) : new Vector3(1f, num, 1f);
            this.thumbnailLossyScales_[thumbnail].curRateScale = thumbnail.DisplayMesh.transform.localScale;
          }
          this.thumbnailLossyScales_[thumbnail].initParentLossy_ = vector3;
        }
        else if (vector3 == this.thumbnailLossyScales_[thumbnail].initParentLossy_)
        {
          float num = newTex.height > newTex.width ? (float) newTex.width / (float) newTex.height : (float) newTex.height / (float) newTex.width;
          Vector3 rateScale = newTex.height > newTex.width ? new Vector3(num, 1f, 1f) : new Vector3(1f, num, 1f);
          thumbnail.DisplayMesh.transform.localScale = new Vector3(rateScale.x * thumbnail.InitLossyScale.x * vec.x, rateScale.y * thumbnail.InitLossyScale.y * vec.y, rateScale.z * thumbnail.InitLossyScale.z * vec.z);
          this.thumbnailLossyScales_[thumbnail].curRateScale = rateScale;
        }
        else
        {
          float num = newTex.height > newTex.width ? (float) newTex.width / (float) newTex.height : (float) newTex.height / (float) newTex.width;
          thumbnail.DisplayMesh.transform.localScale = newTex.height > newTex.width ? new Vector3(num, 1f, 1f) : new Vector3(1f, num, 1f);
          this.thumbnailLossyScales_[thumbnail].curRateScale = thumbnail.DisplayMesh.transform.localScale;
        }
        if (thumbnail.gameObject.activeSelf)
          return;
        thumbnail.gameObject.SetActive(true);
      }
      else
      {
        if (thumbnail.DisplaySprite == null)
          return;
        Texture2D mainTexture = newTex;
        if (mainTexture == null)
          return;
        // The sprite covers the whole texture, pivoted at its centre.
        thumbnail.DisplaySprite.sprite = Sprite.Create(mainTexture, new Rect(0.0f, 0.0f, (float) mainTexture.width, (float) mainTexture.height), new Vector2(0.5f, 0.5f));
        Vector2 one = Vector2.one;
        // Size priority: a reference mesh gives a uniform scale from GetScaleByMesh. Otherwise a
        // direct size is used if either axis is nonzero. If neither applies, the scale stays at 1.
        if (thumbnail.SpriteSizeReferenceMesh != null)
        {
          float rate = this.GetScaleByMesh(new Vector2((float) mainTexture.width, (float) mainTexture.height), thumbnail.SpriteSizeReferenceMesh.gameObject);
          one.x = one.y = rate;
        }
        else if (thumbnail.DisplaySpriteSizeDirect.x != 0f || thumbnail.DisplaySpriteSizeDirect.y != 0f)
          one = thumbnail.DisplaySpriteSizeDirect;
        if (isNative)
          one.y *= -1f;
        thumbnail.DisplaySprite.transform.localScale = new Vector3(one.x, one.y, 1f);
        if (thumbnail.gameObject.activeSelf)
          return;
        thumbnail.gameObject.SetActive(true);
      }
    }
  }
}
