/*
 * Manages video summaries on disk around the shared VSWWrapper instance. It resolves a working
 * folder into an OriginalFiles tree (camera, overlap id, Meta and Video folders) and a
 * VideoSummaryFiles tree (camera, session), and keeps one open session whose settings are stored
 * in SessionInfo.xml. A summary runs as a call sequence: StartSummary, then SetMetaDataInfo; the
 * wrapper's meta-complete callback lists the video still needed; then SetVideoDataInfo,
 * OnChunkFinish and CompleteVideoData supply it. Wrapper callbacks arrive on the wrapper's threads
 * and are re-raised through this class's events. Playback runs on a BackgroundWorker that paces
 * frame requests and pauses to buffer while the summary is still being produced, using state
 * shared with those callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VSW;
using VSM.Util;
using System.IO;
using VSM.Cache;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;

using System.Runtime.InteropServices;

namespace VSM
{
    public class VideoSummaryManager : IDisposable
    {
        #region CallBack Delegate!!
        // meta event parser 
        public event dNotify_Progress_Float CallbackProgressMeta
        {
            // Adds a handler without a lock. The loop reads the current delegate, combines the new
            // handler into it, and publishes the result with Interlocked.CompareExchange only if
            // the field still holds what was read. If another thread subscribed or unsubscribed in
            // between, CompareExchange returns that newer value, the test fails, and the combine
            // is retried on it, so no concurrent change is lost. Every event in this region uses
            // the same pattern.
            add
            {
                dNotify_Progress_Float oldHandler;
                dNotify_Progress_Float assumed;
                oldHandler = this.CallbackProgressFromMeta;
                do
                {
                    // This is the snapshot that this pass expects to replace. CompareExchange
                    // compares the field against it by reference.
                    assumed = oldHandler;
                    dNotify_Progress_Float newHandler = (dNotify_Progress_Float)Delegate.Combine(assumed, value);
                    // CompareExchange returns whatever the field held just before the call. A
                    // value equal to assumed means the swap took effect; any other value means
                    // another thread won the race and the loop runs again.
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackProgressFromMeta, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            // Removal mirrors the add loop but uses Delegate.Remove. Removing a handler that was
            // never added leaves the delegate as it was. Removing the last handler leaves null,
            // which the private invokers below test for before calling.
            remove
            {
                dNotify_Progress_Float oldHandler;
                dNotify_Progress_Float assumed;
                oldHandler = this.CallbackProgressFromMeta;
                do
                {
                    assumed = oldHandler;
                    dNotify_Progress_Float newHandler = (dNotify_Progress_Float)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackProgressFromMeta, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        // meta event parser 
        public event dNotify_Complete CallbackCompleteMeta
        {
            // Backs CallbackCompleteFromMeta. CompleteMetaCallback raises it first, before any
            // chunk data is read, so subscribers run on the wrapper's callback thread while the
            // rest of that method is still pending.
            add
            {
                dNotify_Complete oldHandler;
                dNotify_Complete assumed;
                oldHandler = this.CallbackCompleteFromMeta;
                do
                {
                    assumed = oldHandler;
                    dNotify_Complete newHandler = (dNotify_Complete)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackCompleteFromMeta, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            // Same compare-and-swap removal. A handler added twice must be removed twice, because
            // Delegate.Remove takes off only the last matching entry.
            remove
            {
                dNotify_Complete oldHandler;
                dNotify_Complete assumed;
                oldHandler = this.CallbackCompleteFromMeta;
                do
                {
                    assumed = oldHandler;
                    dNotify_Complete newHandler = (dNotify_Complete)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackCompleteFromMeta, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        // summary module
        public event dNotify_Progress_Integer CallbackProgressSummary
        {
            // Backs CallbackProgressFromSummary. ProgressSummaryCallback rounds the wrapper's
            // float progress to an int before raising it.
            add
            {
                dNotify_Progress_Integer oldHandler;
                dNotify_Progress_Integer assumed;
                oldHandler = this.CallbackProgressFromSummary;
                do
                {
                    assumed = oldHandler;
                    dNotify_Progress_Integer newHandler = (dNotify_Progress_Integer)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackProgressFromSummary, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            // The removal loop retries exactly like the add loop when another thread changes the
            // field at the same moment.
            remove
            {
                dNotify_Progress_Integer oldHandler;
                dNotify_Progress_Integer assumed;
                oldHandler = this.CallbackProgressFromSummary;
                do
                {
                    assumed = oldHandler;
                    dNotify_Progress_Integer newHandler = (dNotify_Progress_Integer)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackProgressFromSummary, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        // summary module
        public event dNotify_Complete CallbackCompleteSummary
        {
            // Backs CallbackCompleteFromSummary. CompleteSummaryCallback raises it last, after the
            // manager state is back to IDLE and any waiting playback has been released.
            add
            {
                dNotify_Complete oldHandler;
                dNotify_Complete assumed;
                oldHandler = this.CallbackCompleteFromSummary;
                do
                {
                    assumed = oldHandler;
                    dNotify_Complete newHandler = (dNotify_Complete)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackCompleteFromSummary, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                dNotify_Complete oldHandler;
                dNotify_Complete assumed;
                oldHandler = this.CallbackCompleteFromSummary;
                do
                {
                    assumed = oldHandler;
                    dNotify_Complete newHandler = (dNotify_Complete)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackCompleteFromSummary, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        // delete thread
        public event dNotify_Progress_Float CallbackProgressDeleteSession
        {
            // Backs the progress of Thread_DeleteSession. It reports a fraction: the running item
            // count divided by the files and folders counted in the session folder.
            add
            {
                dNotify_Progress_Float oldHandler;
                dNotify_Progress_Float assumed;
                oldHandler = this.CallbackProgressDeleteSessionThread;
                do
                {
                    assumed = oldHandler;
                    dNotify_Progress_Float newHandler = (dNotify_Progress_Float)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackProgressDeleteSessionThread, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                dNotify_Progress_Float oldHandler;
                dNotify_Progress_Float assumed;
                oldHandler = this.CallbackProgressDeleteSessionThread;
                do
                {
                    assumed = oldHandler;
                    dNotify_Progress_Float newHandler = (dNotify_Progress_Float)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackProgressDeleteSessionThread, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        // delete thread
        public event dNotify_Complete_String CallbackCompleteDeleteSession
        {
            // Backs completion of Thread_DeleteSession, which passes the deleted folder's name. It
            // is raised even when some deletions failed; in that case an error event follows.
            add
            {
                dNotify_Complete_String oldHandler;
                dNotify_Complete_String assumed;
                oldHandler = this.CallbackCompleteDeleteSessionThread;
                do
                {
                    assumed = oldHandler;
                    dNotify_Complete_String newHandler = (dNotify_Complete_String)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackCompleteDeleteSessionThread, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                dNotify_Complete_String oldHandler;
                dNotify_Complete_String assumed;
                oldHandler = this.CallbackCompleteDeleteSessionThread;
                do
                {
                    assumed = oldHandler;
                    dNotify_Complete_String newHandler = (dNotify_Complete_String)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackCompleteDeleteSessionThread, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        // delete all thread
        public event dNotify_Progress_Float CallbackProgressDeleteAll
        {
            // Backs progress from Thread_DeleteAllThread. That progress is counted over
            // OriginalFiles and VideoSummaryFiles together, as one total.
            add
            {
                dNotify_Progress_Float oldHandler;
                dNotify_Progress_Float assumed;
                oldHandler = this.CallbackProgressDeleteAllThread;
                do
                {
                    assumed = oldHandler;
                    dNotify_Progress_Float newHandler = (dNotify_Progress_Float)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackProgressDeleteAllThread, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                dNotify_Progress_Float oldHandler;
                dNotify_Progress_Float assumed;
                oldHandler = this.CallbackProgressDeleteAllThread;
                do
                {
                    assumed = oldHandler;
                    dNotify_Progress_Float newHandler = (dNotify_Progress_Float)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackProgressDeleteAllThread, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        // delete all thread
        public event dNotify_Complete_String CallbackCompleteDeleteAll
        {
            // Backs completion of Thread_DeleteAllThread, which passes the working folder path it
            // was given.
            add
            {
                dNotify_Complete_String oldHandler;
                dNotify_Complete_String assumed;
                oldHandler = this.CallbackCompleteDeleteAllThread;
                do
                {
                    assumed = oldHandler;
                    dNotify_Complete_String newHandler = (dNotify_Complete_String)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackCompleteDeleteAllThread, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                dNotify_Complete_String oldHandler;
                dNotify_Complete_String assumed;
                oldHandler = this.CallbackCompleteDeleteAllThread;
                do
                {
                    assumed = oldHandler;
                    dNotify_Complete_String newHandler = (dNotify_Complete_String)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackCompleteDeleteAllThread, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        // export thread
        public event dNotify_Progress_Float CallbackProgressExport
        {
            // Backs export progress, which ProgressExportCallback relays from the wrapper
            // unchanged.
            add
            {
                dNotify_Progress_Float oldHandler;
                dNotify_Progress_Float assumed;
                oldHandler = this.CallbackProgressExportThread;
                do
                {
                    assumed = oldHandler;
                    dNotify_Progress_Float newHandler = (dNotify_Progress_Float)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackProgressExportThread, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                dNotify_Progress_Float oldHandler;
                dNotify_Progress_Float assumed;
                oldHandler = this.CallbackProgressExportThread;
                do
                {
                    assumed = oldHandler;
                    dNotify_Progress_Float newHandler = (dNotify_Progress_Float)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackProgressExportThread, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        // export thread
        public event dNotify_Complete CallbackCompleteExport
        {
            // Backs export completion. ProgressExportCallback raises it for any progress report at
            // or above 1.0.
            add
            {
                dNotify_Complete oldHandler;
                dNotify_Complete assumed;
                oldHandler = this.CallbackCompleteExportThread;
                do
                {
                    assumed = oldHandler;
                    dNotify_Complete newHandler = (dNotify_Complete)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackCompleteExportThread, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                dNotify_Complete oldHandler;
                dNotify_Complete assumed;
                oldHandler = this.CallbackCompleteExportThread;
                do
                {
                    assumed = oldHandler;
                    dNotify_Complete newHandler = (dNotify_Complete)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackCompleteExportThread, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        // vswrapper error
        public event dNotify_Error CallbackError
        {
            // Backs the error event. Besides relaying wrapper errors, it is raised from the catch
            // blocks of the callbacks, the delete threads and the summary steps, because no return
            // value from those paths reaches the caller.
            add
            {
                dNotify_Error oldHandler;
                dNotify_Error assumed;
                oldHandler = this.CallbackErrorfromVSL;
                do
                {
                    assumed = oldHandler;
                    dNotify_Error newHandler = (dNotify_Error)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackErrorfromVSL, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                dNotify_Error oldHandler;
                dNotify_Error assumed;
                oldHandler = this.CallbackErrorfromVSL;
                do
                {
                    assumed = oldHandler;
                    dNotify_Error newHandler = (dNotify_Error)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackErrorfromVSL, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        // summary module
        public event dNotify_Frame CallbackFrame
        {
            // Backs per-frame delivery from VideoFrameCallback. An end-frame result that lies
            // inside the summary length reaches subscribers as WARNING_WAIT_BUFFERING instead.
            add
            {
                dNotify_Frame oldHandler;
                dNotify_Frame assumed;
                oldHandler = this.CallbackGetFrame;
                do
                {
                    assumed = oldHandler;
                    dNotify_Frame newHandler = (dNotify_Frame)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackGetFrame, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                dNotify_Frame oldHandler;
                dNotify_Frame assumed;
                oldHandler = this.CallbackGetFrame;
                do
                {
                    assumed = oldHandler;
                    dNotify_Frame newHandler = (dNotify_Frame)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackGetFrame, newHandler, assumed);
                } while (oldHandler != assumed);
            }

        }

        // 서머리 찾는 요청
        public event dNotify_Summary_Meta CallbackSummaryMetaData
        {
            // Backs the event raised near the end of CompleteMetaCallback. It carries the merged
            // list of video sections still required and the summary length reported by the
            // wrapper.
            add
            {
                dNotify_Summary_Meta oldHandler;
                dNotify_Summary_Meta assumed;
                oldHandler = this.CallbackGetSummaryMetaData;
                do
                {
                    assumed = oldHandler;
                    dNotify_Summary_Meta newHandler = (dNotify_Summary_Meta)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackGetSummaryMetaData, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                dNotify_Summary_Meta oldHandler;
                dNotify_Summary_Meta assumed;
                oldHandler = this.CallbackGetSummaryMetaData;
                do
                {
                    assumed = oldHandler;
                    dNotify_Summary_Meta newHandler = (dNotify_Summary_Meta)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.CallbackGetSummaryMetaData, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        #endregion CallBack Delegate!!

        #region Local Variable!!

        #region Callback Delegate handler
        // meta event parser 
        private dNotify_Progress_Float CallbackProgressFromMeta;
        /// <summary>
        /// Invoked by CompleteMetaCallback before it queries chunks.
        /// </summary>
        private dNotify_Complete CallbackCompleteFromMeta;

        // summary module
        private dNotify_Progress_Integer CallbackProgressFromSummary;
        /// <summary>
        /// Invoked by CompleteSummaryCallback after the state reset.
        /// </summary>
        private dNotify_Complete CallbackCompleteFromSummary;

        // delete thread
        private dNotify_Progress_Float CallbackProgressDeleteSessionThread;
        /// <summary>
        /// Invoked by Thread_DeleteSession with the folder name.
        /// </summary>
        private dNotify_Complete_String CallbackCompleteDeleteSessionThread;

        // delete all thread
        private dNotify_Progress_Float CallbackProgressDeleteAllThread;
        /// <summary>
        /// Invoked by Thread_DeleteAllThread with the working folder path.
        /// </summary>
        private dNotify_Complete_String CallbackCompleteDeleteAllThread;

        // export thread
        private dNotify_Progress_Float CallbackProgressExportThread;
        /// <summary>
        /// Invoked by ProgressExportCallback once progress reaches 1.0.
        /// </summary>
        private dNotify_Complete CallbackCompleteExportThread;

        // vswrapper error
        private dNotify_Error CallbackErrorfromVSL;

        // image frame
        private dNotify_Frame CallbackGetFrame;

        // 서머리 찾는 요청
        private dNotify_Summary_Meta CallbackGetSummaryMetaData;
        #endregion

        #region VSWLWrapper instance
        /// <summary>
        /// Holds the wrapper instance taken in the constructor. Every summary, playback and export
        /// request goes through it. Dispose exits and disposes it, so calls made after Dispose
        /// reach a wrapper that has already been shut down.
        /// </summary>
        private VSWWrapper VSLW = null;
        #endregion

        #region Enumeration State Value
        /// <summary>
        /// Overall mode of the manager. StartSummary enters VIDEO_SUMMARY, and
        /// CompleteSummaryCallback or CancelSummary leave it. RunPlaybackWorker enters PLAYBACK
        /// only when no summary is running, and the worker's completion drops back to IDLE under
        /// the same condition, so playback does not overwrite an active summary. While
        /// VIDEO_SUMMARY holds, SetFilter, SetDensity, SetTimeZone and DeleteAll refuse to run.
        /// </summary>
        private enum VSM_State
        {
            IDLE,
            VIDEO_SUMMARY,
            PLAYBACK
        }

        /// <summary>
        /// Playback sub-state. VideoFrameCallback turns PLAY into WAIT when a requested frame is
        /// not produced yet. The worker then turns WAIT into BUFFERING. ProgressSummaryCallback,
        /// CompleteSummaryCallback or the worker's own check move BUFFERING back to PLAY.
        /// StopVideoFrame and the worker's completion set IDLE.
        /// </summary>
        private enum Play_State
        {
            IDLE,
            PLAY,
            WAIT,
            BUFFERING
        }

        /// <summary>
        /// Both fields are volatile because wrapper callbacks, the playback worker and caller
        /// threads all write them, and the polling loops must see each change.
        /// </summary>
        private volatile VSM_State VSMState = VSM_State.IDLE;
        private volatile Play_State PlayState = Play_State.IDLE;
        /// <summary>
        /// Frame time, in milliseconds, of the last end-frame report that still lay inside the
        /// summary. The buffering target is measured from it.
        /// </summary>
        private TimeSpan SummaryProgressValue = new TimeSpan();
        /// <summary>
        /// Summary progress, in milliseconds, that ProgressSummaryCallback must reach before
        /// buffering ends. The worker sets it when it enters BUFFERING.
        /// </summary>
        private TimeSpan EscapeBufferingProgressValue = new TimeSpan();
        #endregion

        #region Thread info
        /// <summary>
        /// Null whenever no session is open. Most callbacks and steps test it and stop, because
        /// CloseSession or CancelSummary can change the session from another thread at any time.
        /// </summary>
        private SessionInfo CurrentSessionInfo = null;

        /// <summary>
        /// One worker instance serves every play. InitPlaybackWorker hooks its handlers once in the
        /// constructor, and each play calls RunWorkerAsync on this same object.
        /// </summary>
        private BackgroundWorker PlaybackWorker = null;
        private Task ExportTaskWorker = null;


        private CancellationTokenSource ctSource = null;
        /// <summary>
        /// Read only by the playback worker's wait loop and main loop. StopVideoFrame sets it so
        /// both loops exit without waiting out a frame timeout. PlaybackVideoFrame and
        /// GetSummaryFrame clear it.
        /// </summary>
        private bool IsBlockFrameCallback = false;
        /// <summary>
        /// An auto-reset event: each Set from VideoFrameCallback releases exactly one wait of the
        /// worker, which pairs one frame request with one answer.
        /// </summary>
        private AutoResetEvent PlaybackAutoResetEvent = null;


        // Mutex
        private static Mutex muPlayback = new Mutex(false, "mutexPlayback");
        /// <summary>
        /// These mutexes are static and named, so each name is shared by all instances and by any
        /// process that opens the same name. muPlayback serialises PlaybackVideoFrame, and this one
        /// serialises StopVideoFrame. PlaybackVideoFrame calls StopVideoFrame while holding
        /// muPlayback, so the two are always taken in that order.
        /// </summary>
        private static Mutex muStopVideo = new Mutex(false, "mutexStopVideo");
        #endregion

        #region Direcory Information
        /// <summary>
        /// SetWorkingDir sets the working folder, its OriginalFiles folder and its
        /// VideoSummaryFiles folder. CreateSession or SetSession fill the rest: the camera folders
        /// under both roots, the overlap-id folder under the original camera folder with its Meta
        /// and Video subfolders, and the open session's folder under the summary camera folder.
        /// Every path is built with a trailing backslash so file names can be appended directly.
        /// </summary>
        private DirectoryInfo WorkingDirInfo = null;
        private DirectoryInfo OriginalDirInfo = null;
        private DirectoryInfo VideoSummaryDirInfo = null;
        private DirectoryInfo OriginalCamDirInfo = null;
        private DirectoryInfo SessionCamDirInfo = null;
        private DirectoryInfo OriginalOverlapIdDirInfo = null;
        private DirectoryInfo OriginalMetaDirInfo = null;
        private DirectoryInfo OriginalVideoDirInfo = null;
        private DirectoryInfo CurrentSessionDirInfo = null;
        #endregion

        #region Time Section List
        /// <summary>
        /// Video sections still to be supplied for the current summary. CompleteMetaCallback
        /// rebuilds the list and OnChunkFinish addresses it by index, so an index refers to the
        /// list as last announced through CallbackSummaryMetaData.
        /// </summary>
        private List<TimeSection> RequireVideoList = null;
        private List<TimeSection> ExistVideoList = null;
        #endregion

        #region State Flags
        /// <summary>
        /// Lets Dispose(bool) unregister from and shut down the wrapper only once, however many
        /// times Dispose is called.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// True only while CancelSummary runs. CompleteMetaCallback checks it between its stages,
        /// so a cancel that overlaps the meta-complete callback stops that callback's remaining
        /// work.
        /// </summary>
        private bool m_bCancelSummary = false;
        private int m_nSecIndex = 0;
        #endregion

        #region PlaybackArgs
        /// <summary>
        /// Argument carried through the thread pool into the worker. The worker reads StartTimeSec
        /// as a millisecond position in the summary. Speed multiplies the 100 ms step the position
        /// advances each frame.
        /// </summary>
        private struct PlaybackArgs
        {
            public int StartTimeSec;
            public float Speed;

            public PlaybackArgs(int _startTimeSec, float _speed)
            {
                StartTimeSec = _startTimeSec;
                Speed = _speed;
            }
        }
        #endregion

        #region Playback time/frame ratio
        /// <summary>
        /// Poll interval for the file-delete waits, the worker-stop waits and the buffering loop.
        /// 500 polls come to about 5 s and 1000 polls to about 10 s.
        /// </summary>
        const int WAIT_INTERVAL_MS = 10;
        /// <summary>
        /// Amount of summary time, scaled by playback speed, that must be produced past the stall
        /// point before buffering ends. At speed 2 this is 20000 ms.
        /// </summary>
        const int BUFFERING_DURATION_MS = 10000;
        /// <summary>
        /// A count of frame-wait rounds, not milliseconds. Each round waits up to 100 ms, so the
        /// worker gives up on a frame answer after about 20 s.
        /// </summary>
        const int PLAYBACK_TIME_OUT = 200;
        #endregion

        #endregion

        #region VSM Constructor!!!
        /// <summary>
        /// VideoSummaryManager 클래스의 생성자.
        /// VSW의 인스턴스 선언 및 다양한 변수의 초기화를 진행한다.
        /// 각종 Callback의 등록 및 백그라운드 스레드의 초기화가 이루어진다.
        /// </summary>
        public VideoSummaryManager()
        {
            Trace.WriteLine("[VSM][VideoSummaryManager] Start!");
            // Takes the shared wrapper instance. VSWInitInstance is called on it once for every
            // manager constructed.
            VSLW = VSWWrapper.Instance;
            VSLW.VSWInitInstance();
            VSMState = VSM_State.IDLE;
            PlayState = Play_State.IDLE;
            SummaryProgressValue = new TimeSpan();
            EscapeBufferingProgressValue = new TimeSpan();

            // Init Worker thread
            PlaybackWorker = new BackgroundWorker();

            ctSource = new CancellationTokenSource();
            PlaybackAutoResetEvent = new AutoResetEvent(false);

            // Hooks DoWork and RunWorkerCompleted and enables cancellation. This must happen
            // before any RunWorkerAsync, which only runs later through PlaybackVideoFrame.
            InitPlaybackWorker();

            // Regist Callback Event
            RegistCallbackEvent();

            RequireVideoList = new List<TimeSection>();
            ExistVideoList = new List<TimeSection>();

            Trace.WriteLine("[VSM][VideoSummaryManager] End!");
        }
        #endregion

        #region VSM Destructor!!!
        /// <summary>
        /// VideoSummaryManager 클래스의 소멸자.
        /// 등록한 모든 Callback을 삭제하도록 한다.
        /// </summary>
        ~VideoSummaryManager()
        {
            // Runs only for a manager that was never disposed, because Dispose suppresses
            // finalization. It saves the session XML first, then runs Dispose(false), which skips
            // the worker but still unregisters from the wrapper and exits it.
            Trace.WriteLine("[VSM][~VideoSummaryManager] Start!");

            // 현재 세션 정보 보존
            SaveCurrentSessionInfo();

            Dispose(false);

            Trace.WriteLine("[VSM][~VideoSummaryManager] End!");
        }
        #endregion

        #region Dispose!!
        #region IDisposable 구현.
        /// <summary>
        ///  IDisposable 소멸자.
        /// </summary>
        public void Dispose()
        {
            // Passing true marks an explicit call, so managed members are released too.
            // SuppressFinalize then keeps the finalizer from saving and shutting down a second
            // time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// VideoSummaryManager 클래스에 대한 Dispose.
        /// 등록된 모든 Callback을 삭제하도록 한다.
        /// 각종 스레드 자원을 해제해주도록 한다.
        /// </summary>
        /// <param name="disposing"> Dispose 호출에 대한 관리형 설정을 구분하는 값</param>
        protected virtual void Dispose(bool disposing)
        {
            Trace.WriteLine("[VSM][Dispose] Start(Disposing=" + disposing.ToString() + ", Disposed=" + disposed.ToString() + ")");
            // On later calls only the trace lines run, so Dispose can be called more than once.
            if (!this.disposed)
            {
                // The worker, token source and task are released only on the explicit path.
                if (disposing)
                {
                    if (PlaybackWorker != null)
                    {
                        PlaybackWorker.Dispose();
                    }
                    if (ctSource != null)
                    {
                        ctSource.Dispose();
                    }
                    if (ExportTaskWorker != null)
                    {
                        ExportTaskWorker.Dispose();
                    }
                }
                // Unregist Callback Event
                VSLW.ErrorEvent -= new ErrorDelegate(ErrorCallback);
                // A new delegate built for the same instance method compares equal to the one
                // added in RegistCallbackEvent, so these removals detach the handlers. This list
                // must match RegistCallbackEvent one for one.
                VSLW.ProgressMetaEvent -= new ProgressDelegate(ProgressMetaCallback);
                VSLW.CompleteMetaEvent -= new CompleteDelegate(CompleteMetaCallback);
                VSLW.ProgressSummaryEvent -= new ProgressDelegate(ProgressSummaryCallback);
                VSLW.CompleteSummaryEvent -= new CompleteDelegate(CompleteSummaryCallback);
                VSLW.OutputVideoEvent -= new OutputVideoDelegate(VideoFrameCallback);
                VSLW.ProgressExportEvent -= new ProgressDelegate(ProgressExportCallback);

                // The wrapper is shut down only after the handlers are detached, so no wrapper
                // callback reaches this object while it exits.
                VSLW.VSWExitInstance();
                VSLW.Dispose();

                // Session 닫기
                CloseSession();
                // Set last, after the session references have been cleared.
                disposed = true;
            }
            Trace.WriteLine("[VSM][Dispose] End(Disposing=" + disposing.ToString() + ", Disposed=" + disposed.ToString() + ")");
        }
        #endregion
        #endregion

        #region Callback Function!!
        /// <summary>
        /// 메타 파싱에 대한 진행률을 반환하는 함수. %단위
        /// </summary>
        /// <param name="progress"></param>
        private void ProgressMetaCallback(float progress)
        {
            // 메타 파싱에 대한 진행률을 콜백
            if (CallbackProgressFromMeta != null)
            {
                // Progress is passed through unchanged, on the wrapper's thread.
                CallbackProgressFromMeta(progress);
            }
        }

        /// <summary>
        /// 메타 파싱에 완료되었을 때 호출되는 함수.
        /// </summary>
        private void CompleteMetaCallback()
        {
            // Runs on the wrapper's thread once meta parsing ends. It reads the chunk times, hands
            // video files already in the cache to the wrapper as finished chunks, and works out
            // which video sections must still be fetched. It then merges those sections, announces
            // them with the summary length, and saves the session. Each stage has its own try
            // block that reports failures through the error event and returns. The repeated
            // session and cancel checks stop the work if CancelSummary or CloseSession runs
            // meanwhile.
            if (CurrentSessionInfo == null || m_bCancelSummary)
            {
                return;
            }

            DateTime[] arrChunkTime = null;
            int nChunkCount = 0;
            List<TimeSection> sessionChunkTimeSectionList = new List<TimeSection>();
            List<TimeSection> chunkTimeSectionListFromRequestVideoList = new List<TimeSection>();

            /*
             * Session 정보에 설정된 Origin Time과 메타 파일의 겹치는 구간은 Chunk가 되고,
             * Session 정보에 설정된 Origin Time과 메타 파일의 겹치지 않는 구간은 NotSynced 구간.
             ***********************************************
             *                Session Origin Time
             *                   |----------|
             * |---- MetaFile Time -------------------|
             *                   |---CHUNK--|
             * |NOT SYNCED|                  |NOT SYNCED|
             ************************************************/

            // Chunk 정보를 가져옴
            try
            {
                if (CallbackCompleteFromMeta != null)
                {
                    // Raised before the chunk query, so subscribers learn that meta parsing
                    // finished even if a later step fails.
                    CallbackCompleteFromMeta();
                }

                if (CurrentSessionInfo == null || m_bCancelSummary)
                {
                    return;
                }

                // The wrapper returns the chunk count and fills a flat array with two entries per
                // chunk, start then end. For 2 chunks the array holds 4 entries: s0, e0, s1, e1.
                // Any other length is reported as an error and ends the method.
                nChunkCount = VSLW.VSWGetChunk(out arrChunkTime);
                if (arrChunkTime == null || arrChunkTime.Count() != nChunkCount * 2)
                {
                    // GetChunkArray Error!!!
                    CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "GetChunkArray Error!!!");
                    return;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[VSM][CompleteMetaCallback][VSWGetChunk] " + ex.ToString());
                CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "[VSM][CompleteMetaCallback][VSWGetChunk] " + ex.ToString());
                return;
            }

            if (CurrentSessionInfo == null || m_bCancelSummary)
            {
                return;
            }

            try
            {
                // Chunk 정보로부터 List<TimeSection>을 생성
                try
                {
                    for (int i = 0; i < nChunkCount; i++)
                    {
                        // Entries 2i and 2i+1 form one section. With the example above, i = 1
                        // pairs entries 2 and 3.
                        TimeSection chunkTimeSection = new TimeSection(arrChunkTime[i * 2], arrChunkTime[(i * 2) + 1]);
                        sessionChunkTimeSectionList.Add(chunkTimeSection);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[VSM][CompleteMetaCallback][SendVideoFile][MakeChunkList] " + ex.ToString());
                    CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "[VSM][CompleteMetaCallback][SendVideoFile][MakeChunkList] " + ex.ToString());
                    return;
                }

                // Chunk 정보에 맞는 캐쉬 정보를 가져옴으로써 구해야 하는 비디오 파일 구간 구함.
                try
                {
                    List<string> requireVideoFilePathList = new List<string>();
                    try
                    {
                        if (OriginalVideoDirInfo == null)
                        {
                            Trace.WriteLine("[VSM][CompleteMetaCallback][SendVideoFile][SendCacheVideoFile][GetFilePathList] this.OriginalVideoDirInfo == null");
                            return;
                        }
                        // Need CurrentSessionInfo!!!
                        if (CurrentSessionInfo == null || m_bCancelSummary)
                        {
                            Trace.WriteLine("[VSM][CompleteMetaCallback][SendVideoFile][SendCacheVideoFile][GetFilePathList] this.CurrentSessionInfo == null");
                            return;
                        }
                        // Lists the video files already present in the original Video folder for
                        // the session's time span and overlap id. These do not have to be fetched
                        // again.
                        requireVideoFilePathList = VSMCacheManager.GetFilePathList(OriginalVideoDirInfo, CurrentSessionInfo.OriginTimeInfo, CurrentSessionInfo.OverlapTrackId, TimeSec.Video, VSMCacheManager.GetVideoFileTimeSecInfo);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("[VSM][CompleteMetaCallback][SendVideoFile][SendCacheVideoFile][GetFilePathList] " + ex.ToString());
                        CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "[VSM][CompleteMetaCallback][SendVideoFile][SendCacheVideoFile][GetFilePathList] " + ex.ToString());
                        return;
                    }
                    try
                    {
                        foreach (string filePath in requireVideoFilePathList)
                        {
                            // Each cached file is given to the wrapper, and its time span is
                            // marked as a finished chunk straight away.
                            VSLW.VSWAddVideoFile(filePath);
                            DateTime startTime = VSMCacheManager.GetStartTime(filePath);
                            DateTime endTime = VSMCacheManager.GetEndTime(filePath);
                            // The start and end times are parsed from the file path. A result
                            // equal to either fixed date is treated as a failed parse, as the
                            // trace says. Such a file has already been added above but is not
                            // marked finished.
                            if (startTime.CompareTo(new DateTime(1, 1, 1, 0, 0, 0)) == 0 || endTime.CompareTo(new DateTime(9999, 9, 9, 9, 9, 9)) == 0)
                            {
                                Trace.WriteLine("[VSM][CompleteMetaCallback][ParsingFilePath] ERROR : Failed Parsing filePath! (FilePath = " + filePath + ")");
                                continue;
                            }
                            VSLW.VSWSetChunkFinish(startTime, endTime);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("[VSM][CompleteMetaCallback][SendVideoFile][SendCacheVideoFile][VSWAddVideoFile] " + ex.ToString());
                        CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "[VSM][CompleteMetaCallback][SendVideoFile][SendCacheVideoFile][VSWAddVideoFile] " + ex.ToString());
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[VSM][CompleteMetaCallback][SendVideoFile][SendCacheVideoFile] " + ex.ToString());
                    CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "[VSM][CompleteMetaCallback][SendVideoFile][SendCacheVideoFile] " + ex.ToString());
                    return;
                }

                // Chunk 정보에 맞게 요청해야 하는 비디오 파일 리스트를 생성.
                try
                {
                    // Rebuilt from scratch on each meta completion, so indexes from an earlier
                    // announcement no longer apply.
                    RequireVideoList.Clear();

                    foreach (TimeSection sessionChunkTimeSectionItem in sessionChunkTimeSectionList)
                    {
                        if (CurrentSessionInfo == null || m_bCancelSummary)
                        {
                            return;
                        }
                        // For each chunk, looks up the sections of the original camera folder's
                        // cache that the chunk still needs. A null or empty answer adds nothing.
                        List<TimeSection> chunkTimeSectionList = VSMCacheManager.GetTimeSectionList(OriginalCamDirInfo, sessionChunkTimeSectionItem, CurrentSessionInfo.OverlapTrackId, TimeSec.Video, VSMCacheManager.GetVideoFileTimeSecInfo);
                        if (chunkTimeSectionList != null && chunkTimeSectionList.Count > 0)
                        {
                            foreach (TimeSection printTimeSection in chunkTimeSectionList)
                            {
                                Trace.WriteLine("[VSM][CompleteMetaCallback][RequestVideo] Start = " + printTimeSection.StartTime.ToString() + ", End = " + printTimeSection.EndTime.ToString());
                            }
                            RequireVideoList.AddRange(chunkTimeSectionList);
                        }
                    }

                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[VSM][CompleteMetaCallback][SendVideoFile][RequestVideoList] " + ex.ToString());
                    CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "[VSM][CompleteMetaCallback][SendVideoFile][RequestVideoList] " + ex.ToString());
                    return;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[VSM][CompleteMetaCallback][SendVideoFile] " + ex.ToString());
                CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "[VSM][CompleteMetaCallback][SendVideoFile] " + ex.ToString());
                return;
            }

            if (CurrentSessionInfo == null || m_bCancelSummary)
            {
                return;
            }

            // 서머리 길이를 가져오고, 요청 비디오 구간의 겹치는 부분을 정리.
            try
            {
                int summaryLength = VSLW.VSWGetSummaryLength();
                // The merge pass runs only with two or more sections. It walks them in list order
                // and compares each one only with the last section kept. For example, with
                // [10:00:00, 10:05:00] kept and next [10:04:00, 10:08:00], the overlap trims the
                // next one to [10:05:01, 10:08:00]. A next section [10:01:00, 10:03:00] lying
                // inside the kept one is dropped, because neither branch takes it.
                if (RequireVideoList.Count > 1)
                {
                    chunkTimeSectionListFromRequestVideoList.AddRange(RequireVideoList);
                    RequireVideoList.Clear();

                    // The loop iterates the copy made above, because RequireVideoList was cleared
                    // and is refilled inside it.
                    foreach (TimeSection requireTimeSection in chunkTimeSectionListFromRequestVideoList)
                    {
                        if (RequireVideoList.Count <= 0)
                        {
                            RequireVideoList.Add(requireTimeSection);
                        }
                        else
                        {
                            TimeSection lastTimeSection = RequireVideoList.Last();
                            // A disjoint section is kept, unless an equal entry is already present
                            // as judged by List.Contains.
                            if (lastTimeSection.EndTime < requireTimeSection.StartTime)
                            {
                                if (!RequireVideoList.Contains(requireTimeSection))
                                {
                                    RequireVideoList.Add(requireTimeSection);
                                }
                            }
                            else if (lastTimeSection.EndTime == requireTimeSection.StartTime
                                || (lastTimeSection.EndTime > requireTimeSection.StartTime && lastTimeSection.EndTime < requireTimeSection.EndTime))
                            {
                                // A touching or partly overlapping section has its start moved one
                                // second past the last kept end. Example: [10:05:00, 10:05:00]
                                // after a section ending 10:05:00 gets start 10:05:01, which
                                // passes its end, so the end is raised to match, giving [10:05:01,
                                // 10:05:01]. The section object taken from the copied list is
                                // changed in place.
                                requireTimeSection.StartTime = lastTimeSection.EndTime.AddSeconds(1);
                                if (requireTimeSection.StartTime > requireTimeSection.EndTime)
                                {
                                    requireTimeSection.EndTime = requireTimeSection.StartTime;
                                }
                                RequireVideoList.Add(requireTimeSection);
                            }
                        }
                    }
                }

                if (CallbackGetSummaryMetaData != null)
                {
                    // Subscribers receive the merged list object itself, the same one
                    // OnChunkFinish indexes. They also receive the length, which the playback code
                    // reads as milliseconds.
                    CallbackGetSummaryMetaData(RequireVideoList, summaryLength);
                }

                // The values are not stored on cancel, so a cancelled run keeps the session's
                // previous length and chunk list.
                if (CurrentSessionInfo != null && !m_bCancelSummary)
                {
                    CurrentSessionInfo.SummaryLength = summaryLength;
                    CurrentSessionInfo.ChunkTimeInfoList = sessionChunkTimeSectionList;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[VSM][CompleteMetaCallback][VSWGetSummaryLength] " + ex.ToString());
                CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "[VSM][CompleteMetaCallback][VSWGetSummaryLength] " + ex.ToString());
                return;
            }

            if (CurrentSessionInfo == null)
            {
                return;
            }

            try
            {
                // Persists the new length and chunk list to SessionInfo.xml in the session folder.
                SaveCurrentSessionInfo();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[VSM][CompleteMetaCallback][SaveCurrentSessionInfo] " + ex.ToString());
                CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "[VSM][CompleteMetaCallback][SaveCurrentSessionInfo] " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// 서머리 제작 진행률을 반환하는 함수.
        /// </summary>
        /// <param name="progress"></param>
        private void ProgressSummaryCallback(float progress)
        {
            // Buffering...
            if (PlayState == Play_State.BUFFERING)
            {
                // Progress is read here as milliseconds of summary produced. For example, with
                // EscapeBufferingProgressValue at 40000 ms, a report of 40000 or more ends
                // buffering, and the worker's buffering loop then sees PLAY.
                TimeSpan ProgressTimeSpanValue = TimeSpan.FromMilliseconds(progress);

                if (EscapeBufferingProgressValue <= ProgressTimeSpanValue)
                {
                    PlayState = Play_State.PLAY;
                }
            }

            if (CallbackProgressFromSummary != null)
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // number, so 2.5 becomes 2 and 3.5 becomes 4.
                CallbackProgressFromSummary(Convert.ToInt32(progress));
            }
        }

        /// <summary>
        /// 서머리 제작이 종료되었을 때 호출되는 함수.
        /// </summary>
        private void CompleteSummaryCallback()
        {
            // IDLE is set first so that the option setters and DeleteAll are accepted again by the
            // time subscribers hear of completion.
            VSMState = VSM_State.IDLE;

            if (CurrentSessionInfo != null)
            {
                string currSessionDirName = CurrentSessionInfo.SessionName;
                string currSessionDirPath = string.Format("{0}{1}\\", SessionCamDirInfo.FullName, currSessionDirName);
                string backupSessionDirName = string.Format("{0}_backup", currSessionDirName);
                string backupSessionDirPath = string.Format("{0}{1}\\", SessionCamDirInfo.FullName, backupSessionDirName);
                DirectoryInfo backupDirInfo = new DirectoryInfo(backupSessionDirPath);

                // backup 폴더가 있을 때 삭제함.
                if (Directory.Exists(backupSessionDirPath))
                {
                    // A finished summary no longer needs the backup that StartSummary made. The
                    // backup is removed on a separate task so the polling deletes do not hold up
                    // the wrapper's callback thread.
                    Task t = new Task(() => this.DeleteFolder(backupSessionDirPath));
                    t.Start();
                }
            }

            // Releases any playback that is still buffering, since no further summary progress
            // will arrive.
            if (PlayState != Play_State.IDLE)
            {
                PlayState = Play_State.PLAY;
            }

            if (CallbackCompleteFromSummary != null)
            {
                CallbackCompleteFromSummary();
            }
        }

        /// <summary>
        /// 서머리의 프레임을 요청하여 해당 프레임을 반환받아 처리하는 함수.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="frameTime"></param>
        /// <param name="frameBuffer"></param>
        /// <param name="bufferSize"></param>
        /// <param name="frameWidth"></param>
        /// <param name="frameHeight"></param>
        /// <param name="xml"></param>
        private void VideoFrameCallback(VSWResultCode result, int frameTime, byte[] frameBuffer, int bufferSize, int frameWidth, int frameHeight, string xml)
        {
            // Runs on the wrapper's thread for each frame answer. It turns an in-range end-frame
            // result into a buffering warning, delivers the frame, wakes the playback worker, and
            // stops playback once the position has left the summary.
            if (CurrentSessionInfo == null)
            {
                Trace.WriteLine("[VSM][VideoFrameCallback] ERROR : CurrentSessionInfo is null");
                return;
            }
            ResultCode resultCode = result;

            if (CallbackGetFrame != null)
            {
                if (resultCode == ResultCode.ERROR_NOTIFY_END_FRAME)
                {
                    // An end of produced frames that still lies within the summary means more
                    // frames will follow. The time is remembered and the result becomes
                    // WARNING_WAIT_BUFFERING. With SummaryLength 60000, an end at 30000 becomes a
                    // wait, while an end at 60001 or at -100 stays an end. This rewrite happens
                    // only when frame subscribers exist.
                    if (frameTime <= CurrentSessionInfo.SummaryLength && frameTime >= 0)
                    {
                        TimeSpan ProgressTimeSpanValue = TimeSpan.FromMilliseconds(Convert.ToSingle(frameTime));
                        SummaryProgressValue = ProgressTimeSpanValue;
                        resultCode = ResultCode.WARNING_WAIT_BUFFERING;
                    }
                }
                CallbackGetFrame(resultCode, frameTime, frameBuffer, frameWidth, frameHeight, xml);
            }

            // The worker-related steps run only while playback is running. A single
            // GetSummaryFrame request only gets the frame event.
            if (PlaybackWorker.IsBusy)
            {
                if (PlaybackAutoResetEvent != null)
                {
                    // PLAY turns into WAIT here. The worker, released by the Set below, sees WAIT
                    // and enters buffering.
                    if (resultCode == ResultCode.WARNING_WAIT_BUFFERING && PlayState == Play_State.PLAY)
                    {
                        PlayState = Play_State.WAIT;
                    }
                    PlaybackAutoResetEvent.Set();
                }

                // A position past the end or before the start stops playback. StopVideoFrame waits
                // for the worker to finish, and the Set above has already released it.
                if (resultCode == ResultCode.ERROR_NOTIFY_END_FRAME && frameTime > CurrentSessionInfo.SummaryLength)
                {
                    StopVideoFrame();
                }

                if (resultCode == ResultCode.ERROR_NOTIFY_END_FRAME && frameTime < 0)
                {
                    StopVideoFrame();
                }
            }
        }

        /// <summary>
        /// VSW에서 에러가 발생했을 때 호출되는 함수.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="errorMsg"></param>
        private void ErrorCallback(VSWResultCode result, string errorMsg)
        {
            // Wrapper errors are relayed unchanged to subscribers.
            if (CallbackErrorfromVSL != null)
            {
                CallbackErrorfromVSL(result, errorMsg);
            }
        }

        /// <summary>
        /// ExportResultVideo 함수에서 진행률을 확인하는 함수.
        /// </summary>
        /// <param name="progress"></param>
        private void ProgressExportCallback(float progress)
        {
            // Export progress is a fraction here, with 1.0 meaning done.
            if (CallbackProgressExportThread != null)
            {
                CallbackProgressExportThread(progress);
            }

            if (CallbackCompleteExportThread != null)
            {
                // Checked on every report, so completion is raised for each report at or above
                // 1.0.
                if(progress >= 1.0f)
                {
                    CallbackCompleteExportThread();
                }
            }
        }
        #endregion

        #region RegistCallbackEvent
        /// <summary>
        /// RegistCallbackEvent.
        /// VSW에 Callback 등록을 하는 함수.
        /// </summary>
        private void RegistCallbackEvent()
        {
            // Each handler added here has a matching removal in Dispose(bool). A new handler needs
            // both.
            VSLW.ErrorEvent                         += new ErrorDelegate(ErrorCallback);
            VSLW.ProgressMetaEvent                  += new ProgressDelegate(ProgressMetaCallback);
            VSLW.CompleteMetaEvent                  += new CompleteDelegate(CompleteMetaCallback);
            VSLW.ProgressSummaryEvent               += new ProgressDelegate(ProgressSummaryCallback);
            VSLW.CompleteSummaryEvent               += new CompleteDelegate(CompleteSummaryCallback);
            VSLW.OutputVideoEvent                   += new OutputVideoDelegate(VideoFrameCallback);
            VSLW.ProgressExportEvent                += new ProgressDelegate(ProgressExportCallback);
        }
        #endregion


        /// <summary>
        /// 현재 세션 정보를 현재 세션 폴더의 XML 파일에 저장시키는 함수.
        /// </summary>
        /// <returns>함수의 성공 여부</returns>
        private bool SaveCurrentSessionInfo()
        {
            // Without a session folder, nothing is written and the method returns false.
            // CreateSession and SetSession turn false into ERROR_FAIL.
            if (this.CurrentSessionDirInfo == null)
            {
                Trace.WriteLine("[VSM][SaveCurrentSessionInfo] CurrentSessionDirInfo is null!");
                return false;
            }
            if (this.CurrentSessionInfo != null)
            {
                // The file name is appended directly, so the folder's FullName must end with a
                // separator, as the paths built in CreateSession and SetSession do.
                string filePath = string.Format("{0}SessionInfo.xml", CurrentSessionDirInfo.FullName);
                return VideoSummaryUtil.SaveSessionInfo(filePath, CurrentSessionInfo);
            }
            return false;
        }

        /// <summary>
        /// 메타 파일, 비디오 파일을 오리지널 파일들이 있는 폴더로 옮기는 함수.
        /// </summary>
        /// <param name="filePath">파일의 이동할 경로</param>
        /// <param name="oldFile">이전 파일 경로</param>
        /// <param name="newFilePath">새로 이동할 파일 경로</param>
        /// <returns></returns>
        private bool FileMove(string filePath, string oldFile, out string newFilePath)
        {            
            string camDirName = VideoSummaryUtil.GetCameraDirName(CurrentSessionInfo.CameraNumber);
            string[] onlyFileName = oldFile.Split('\\');

            // newFilePath is filePath followed by the last backslash-separated part of oldFile. A
            // file already at the target is left alone and true is still returned. A missing
            // target folder gives false with a null path.
            if (Directory.Exists(filePath))
            {
                newFilePath = filePath + onlyFileName.LastOrDefault();
                if (!File.Exists(newFilePath))
                {
                    File.Move(oldFile, newFilePath);
                }
            }
            else
            {
                newFilePath = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 클래스 화된 FilterInfo를 기본 데이터형으로 바꾸어주는 함수.
        /// </summary>
        /// <param name="filterInfo"></param>
        /// <returns></returns>
        private FilterInfo changeFilterInfo(FilterInfo filterInfo)
        {
            // Copies the filter into fixed-size point arrays for the wrapper. Every ROI, exclusive
            // area and line gets an array of exactly 11 points. For example, a 4-point polygon
            // keeps points 0 to 3 and gets (0, 0) at 4 to 10, while points past the eleventh are
            // dropped. The point counts are copied as given, not recomputed from the arrays.
            FilterInfo resultData = new FilterInfo();

            VSWMDPolygon[] tempRoi = new VSWMDPolygon[filterInfo.Roi.Count];
            VSWMDPolygon[] tempExclusive = new VSWMDPolygon[filterInfo.Exclusive.Count];
            VSWMDPolyLine[] tempLine = new VSWMDPolyLine[filterInfo.Line.Count];

            for (int i = 0; i < filterInfo.Roi.Count; i++)
            {
                VSWMDPoint[] points = new VSWMDPoint[11];

                for (int j = 0; j < 11; j++)
                {
                    if (j < filterInfo.Roi[i].points.Length)
                    {
                        points[j] = filterInfo.Roi[i].points[j];
                    }
                    else
                    {
                        points[j] = new VSWMDPoint(0.0f, 0.0f);
                    }
                }
                tempRoi[i].appearanceType = filterInfo.Roi[i].appearanceType;
                tempRoi[i].numPoints = filterInfo.Roi[i].numPoints;
                tempRoi[i].points = points;
            }

            // The result list is built from the filled array, so it holds one entry per input ROI,
            // in input order.
            resultData.Roi = tempRoi.ToList();

            // The same padded copy is made for the exclusive areas.
            for (int i = 0; i < filterInfo.Exclusive.Count; i++)
            {
                VSWMDPoint[] points = new VSWMDPoint[11];

                for (int j = 0; j < 11; j++)
                {
                    if (j < filterInfo.Exclusive[i].points.Length)
                    {
                        points[j] = filterInfo.Exclusive[i].points[j];
                    }
                    else
                    {
                        points[j] = new VSWMDPoint(0.0f, 0.0f);
                    }
                }
                tempExclusive[i].appearanceType = filterInfo.Exclusive[i].appearanceType;
                tempExclusive[i].numPoints = filterInfo.Exclusive[i].numPoints;
                tempExclusive[i].points = points;
            }
            resultData.Exclusive = tempExclusive.ToList();

            // Lines get the same copy, but use passType and pointsNum in place of the polygon
            // fields.
            for (int i = 0; i < filterInfo.Line.Count; i++)
            {
                VSWMDPoint[] points = new VSWMDPoint[11];

                for (int j = 0; j < 11; j++)
                {
                    if (j < filterInfo.Line[i].points.Length)
                    {
                        points[j] = filterInfo.Line[i].points[j];
                    }
                    else
                    {
                        points[j] = new VSWMDPoint(0.0f, 0.0f);
                    }
                }
                tempLine[i].passType = filterInfo.Line[i].passType;
                tempLine[i].pointsNum = filterInfo.Line[i].pointsNum;
                tempLine[i].points = points;
            }
            resultData.Line = tempLine.ToList();

            return resultData;
        }

        /// <summary>
        /// 지정된 경로에 파일 삭제하는 함수.
        /// </summary>
        /// <param name="aszFilePath">파일의 경로</param>
        /// <returns></returns>
        public static bool DeleteFile(string aszFilePath)
        {
            // Attributes are cleared first because File.Delete refuses read-only files. The method
            // then polls up to 500 times at 10 ms, about 5 s, until the file is gone. A missing
            // file makes SetAttributes throw, which lands in the catch and returns false.
            try
            {
                // 파일 속성을 Normal
                File.SetAttributes(aszFilePath, FileAttributes.Normal);
                File.Delete(aszFilePath);

                int count = 0;
                while (File.Exists(aszFilePath) && count < 500)
                {
                    System.Threading.Thread.Sleep(WAIT_INTERVAL_MS);
                    count++;
                }
                // A count of 500 means the file was still present after the last poll.
                if(count == 500)
                {
                    Trace.WriteLine("[VSM][DeleteFile] ERROR : Failed Delete File (FilePath" + aszFilePath + ")");
                    return false;
                }

                return true;
            }
            catch(Exception e)
            {
                Trace.WriteLine("[VSM][DeleteFile] ERROR : " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 지정된 경로에 폴더에 있는 파일 및 폴더를 모두 삭제하는 함수.
        /// </summary>
        /// <param name="aszDirPath">폴더의 경로</param>
        /// <returns></returns>
        public static bool DeleteDirectory(string aszDirPath)
        {
            // Deletes the files first, then each subfolder by recursion, then the folder itself. A
            // file that outlasts its polling turns the result false, but the walk goes on. Any
            // exception returns false at once, possibly with part of the tree already removed.
            bool result = true;
            try
            {
                string[] subFiles = System.IO.Directory.GetFiles(aszDirPath);
                string[] subDirs = System.IO.Directory.GetDirectories(aszDirPath);

                foreach (string filesList in subFiles)
                {
                    // 파일 속성을 Normal
                    File.SetAttributes(filesList, FileAttributes.Normal);

                    File.Delete(filesList);

                    int count = 0;
                    while (File.Exists(filesList) && count < 500)
                    {
                        System.Threading.Thread.Sleep(WAIT_INTERVAL_MS);
                        count++;
                    }
                    if (count == 500)
                    {
                        Trace.WriteLine("[VSM][DeleteDirectory] ERROR : Failed Delete File (FilePath" + filesList + ")");
                        result = false;
                    }
                }

                // 폴더 안에 하위폴더가 있다면, 재귀적으로 함수 호출
                foreach (string dirList in subDirs)
                {
                    // The recursive call empties and removes the subfolder, so the outer folder is
                    // empty by the time its own delete runs.
                    bool bSubResult = DeleteDirectory(dirList);
                    //재귀호출
                    if (bSubResult == false)
                    {
                        result = false;
                    }
                }
                //하위 폴더가 없다면, 폴더 삭제 ( 폴더는 비어 있는 상태, 에러 안남!)

                DirectoryInfo dirInfo = new DirectoryInfo(aszDirPath);
                // Attributes are reset so a read-only folder can be removed. Delete(true) also
                // takes anything that appeared after the listing.
                dirInfo.Attributes = FileAttributes.Normal;
                dirInfo.Delete(true);

                int count2 = 0;
                // The folder gets the same polling as files, about 5 s at most.
                while (Directory.Exists(aszDirPath) && count2 < 500)
                {
                    System.Threading.Thread.Sleep(WAIT_INTERVAL_MS);
                    count2++;
                }
                if (count2 == 500)
                {
                    Trace.WriteLine("[VSM][DeleteDirectory] ERROR : Failed Delete Directory (FilePath" + aszDirPath + ")");
                    return false;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[VSM][DeleteDirectory] ERROR : " + e.ToString());
                return false;

            }
            return result;
        }
        
        /// <summary>
        /// 좌표, 시간 정보를 건내줬을 때, 이벤트 정보를 줍니다.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="frameTime"></param>
        /// <returns></returns>
        public EventInfo GetEventInfo(Point point, int frameTime)
        {
            DateTime eventStartTime = new DateTime();
            DateTime eventEndTime = new DateTime();
            DateTime eventOccurrenceTime = new DateTime();
            // Asks the wrapper which event lies under the point at the given summary frame time.
            // The point's double coordinates are narrowed to float for that call.
            ResultCode result = VSLW.VSWGetEventInfo(Convert.ToSingle(point.X), Convert.ToSingle(point.Y), frameTime, out eventStartTime, out eventEndTime, out eventOccurrenceTime);
            
            // Only ERROR_FAIL returns null. Any other code still builds an EventInfo from the
            // three output times.
            if(result == ResultCode.ERROR_FAIL)
            {
                return null;
            }

            EventInfo eventInfo = new EventInfo(eventStartTime, eventEndTime, eventOccurrenceTime);
            return eventInfo;
        }

        /// <summary>
        /// 현재 지정된 폴더에 있는 세션 폴더명 리스트를 불러옴.
        /// </summary>
        /// <param name="workingDir">세션을 불러올 폴더 경로</param>
        /// <returns>세션 폴더면 리스트</returns>
        public List<string> GetSessions(string workingDir)
        {
            List<string> sessions = null;
            // Goes through SetWorkingDir, so this call also replaces the working folder fields. A
            // null result means the folder layout could not be resolved.
            if (SetWorkingDir(workingDir) == ResultCode.SUCCESS_OK)
            {
                sessions = VideoSummaryUtil.GetSessionNames(VideoSummaryDirInfo);
            }

            return sessions;
        }

        /// <summary>
        /// 목록에서 선택한 세션의 경로 추출.
        /// </summary>
        /// <param name="sessionName">세션의 경로를 비교할 경로명</param>
        /// <returns>비교되는 경로 리턴. 없을 시 empty 리턴</returns>
        public string GetSessionPath(string sessionName)
        {
            //***********************      기준 정보 : 카메라 번호      *****************************//
            string cameraNum = VideoSummaryUtil.GetCameraNumFromSessionName(sessionName);
            // The result is the camera folder under VideoSummaryFiles that holds the session, not
            // the session folder itself; callers append the session name. SetWorkingDir must have
            // run first, because VideoSummaryDirInfo is read.
            if (cameraNum != string.Empty)
            {
                return string.Format("{0}{1}\\", VideoSummaryDirInfo.FullName, VideoSummaryUtil.GetCameraDirName(cameraNum));
            }

            return string.Empty;
        }

        /// <summary>
        /// 세션내 확장명을 갖고있는 파일가져오기
        /// </summary>
        /// <param name="extension">파일 확장명</param>
        /// <param name="path">세션 경로</param>
        /// <returns>세션 폴더에 .sec 파일이 존재하면 리턴</returns>
        public string GetSessionExportFile(string extension, string path)
        {
            // Only the folder itself is searched. With several matches, the first entry returned
            // by Directory.GetFiles is used, and that order is not guaranteed. A missing folder
            // makes GetFiles throw.
            string[] files = Directory.GetFiles(path, "*." + extension);

            if (files.Length == 0)
            {
                return string.Empty;
            }
            else
            {
                return files[0];
            }

        }

        /// <summary>
        /// 폴더내 중첩된 모르도 파일 및 폴더를 복사.
        /// </summary>
        /// <param name="sourceFolder">복제할 폴더 경로</param>
        /// <param name="destFolder">복제될 폴더 경로</param>
        /// <returns></returns>
        public bool CopyFolder(string sourceFolder, string destFolder)
        {
            // Copies only the files directly inside sourceFolder, overwriting files of the same
            // name. Subfolders are not visited. Each source file's attributes are reset to Normal
            // along the way. Any exception returns false, possibly after some files were already
            // copied.
            try
            {
                if (!Directory.Exists(destFolder))
                {
                    Directory.CreateDirectory(destFolder);
                }

                DirectoryInfo d = new DirectoryInfo(sourceFolder);
                foreach (FileInfo f in d.GetFiles("*"))
                {
                    // 파일 속성을 Normal
                    f.Attributes = FileAttributes.Normal;

                    string filePath = Path.GetFileName(f.FullName);
                    string destFile = Path.Combine(destFolder, filePath);
                    File.Copy(f.FullName, destFile, true);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 폴더 삭제.
        /// </summary>
        /// <param name="folderDir">삭제할 폴더 경로</param>
        /// <returns>폴더 삭제 성공 유무</returns>
        public bool DeleteFolder(string folderDir)
        {
            // An instance wrapper over DeleteDirectory, used for the backup and session folders.
            return DeleteDirectory(folderDir);
        }

        /// <summary>
        /// 세션 폴더내 SessionInfo.xml을 읽어 세션 정보 가져오기
        /// </summary>
        /// <param name="sessionName">세션 폴더의 폴더명</param>
        /// <returns>SessionInfo.xml 파일의 정보</returns>
        public SessionInfo GetSessionInfo(string sessionName)
        {
            SessionInfo sessionInfo = null;
            string sessionDir = GetSessionPath(sessionName);
            DirectoryInfo sessionDirInfo = VideoSummaryUtil.CheckDirPath(sessionDir);
            // The session folder is the camera folder from GetSessionPath plus the session name.
            // Its SessionInfo.xml is loaded only if CheckDirPath resolves that folder, otherwise
            // null is returned.
            string sessionPath = string.Format("{0}{1}\\", sessionDirInfo.FullName, sessionName);
            DirectoryInfo currSessionDirInfo = VideoSummaryUtil.CheckDirPath(sessionPath);

            if (currSessionDirInfo != null)
            {
                string filePath = string.Format("{0}SessionInfo.xml", currSessionDirInfo.FullName);
                sessionInfo = VideoSummaryUtil.LoadSessionInfo(filePath);
            }

            return sessionInfo;
        }

        /// <summary>
        /// 세션 삭제하기
        /// </summary>
        /// <param name="sessionName">세션 폴더명</param>
        /// <returns></returns>
        public ResultCode DeleteSession(string sessionName)
        {
            // The open session cannot be deleted; callers must close it or switch sessions first.
            if(this.CurrentSessionInfo != null)
            {
                if(this.CurrentSessionInfo.SessionName.Equals(sessionName))
                {
                    return ResultCode.ERROR_FAIL;
                }
            }
            if (!string.IsNullOrEmpty(sessionName))
            {
                string sessionDir = GetSessionPath(sessionName);
                DirectoryInfo sessionDirInfo = VideoSummaryUtil.CheckDirPath(sessionDir);
                // The session folder path is composed the same way as in GetSessionInfo.
                string sessionPath = string.Format("{0}{1}\\", sessionDirInfo.FullName, sessionName);
                // 삭제할 세션의 폴더가 없다면
                DirectoryInfo currSessionDirInfo = VideoSummaryUtil.CheckDirPath(sessionPath);
                if (Directory.Exists(currSessionDirInfo.FullName))
                {
                    // Deletion runs on the thread pool, so SUCCESS_OK only means it was queued.
                    // The outcome arrives through the delete-session events and the error event.
                    ThreadPool.QueueUserWorkItem(Thread_DeleteSession, currSessionDirInfo.FullName);
                }
                else
                {
                    // 폴더를 찾을 수 없습니다.
                    return ResultCode.ERROR_FAIL;
                }
            }
            else
            {
                // 인자 오류
                return ResultCode.ERROR_FAIL;
            }

            return ResultCode.SUCCESS_OK;
        }

        /// <summary>
        /// 설정된 워킹디렉토리 폴더내의 안에 모든 session 파일 및 폴더 삭제하기.
        /// </summary>
        /// <param name="workingDir">워킹 폴더 경로</param>
        /// <returns></returns>
        public ResultCode DeleteAll(string workingDir)
        {
            // Refused while a summary is being produced.
            if (VSMState != VSM_State.IDLE)
            {
                return ResultCode.ERROR_FAIL;
            }

            if (Directory.Exists(workingDir))
            {
                // Queued on the thread pool like DeleteSession; progress and outcome arrive
                // through the delete-all events.
                ThreadPool.QueueUserWorkItem(Thread_DeleteAllThread, workingDir);
            }
            else
            {
                // 폴더를 찾을 수 없습니다.
                return ResultCode.ERROR_FAIL;
            }

            return ResultCode.SUCCESS_OK;
        }

        /// <summary>
        /// 현재 세션을 닫는다.
        /// </summary>
        /// <returns>세션 닫기 성공 여부 반환.</returns>
        public ResultCode CloseSession()
        {
            Trace.WriteLine("[VSM][CloseSession] Called!");
            // Clears only the session and its two folder references. The camera, overlap, meta and
            // video folder fields and the wrapper settings stay as they were until the next
            // CreateSession or SetSession.
            CurrentSessionInfo = null;
            SessionCamDirInfo = null;
            CurrentSessionDirInfo = null;
            return ResultCode.SUCCESS_OK;
        }

        /// <summary>
        /// 지정된 세션 폴더 안에 정보 모두 삭제하기용 스레드
        /// </summary>
        /// <param name="obj">해당 세션 폴더 경로</param>
        private void Thread_DeleteSession(object obj)
        {
            // Runs on the thread pool. It first walks the tree to clear attributes and report
            // progress. DeleteDirectory then removes the folder, and afterwards the original files
            // that GetDeleteOriginPathList returns for this session path are deleted.
            string dirPath = obj as string;
            if (string.IsNullOrEmpty(dirPath))
            {
                if (this.CallbackErrorfromVSL != null)
                {
                    this.CallbackErrorfromVSL(ResultCode.ERROR_FAIL, "[VSM][Thread_DeleteSession] ERROR : Delete Session fail (DirPath=" + dirPath + ")");
                }
                return;
            }

            DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
            // Progress is count / total, with count starting at 1. With 10 items, the first report
            // is 0.1 and the tenth is 1.0.
            int total = VideoSummaryUtil.GetTotalCountFile_N_Dir(dirInfo);
            float count = 1.0f;

            DirectoryInfo[] folders = dirInfo.GetDirectories("*", SearchOption.AllDirectories);
            bool bResult = true;

            try
            {
                if (folders.Length > 0)
                {
                    // Folders are taken in reverse listing order. Each folder's files are
                    // normalised and counted first, then the folder itself.
                    foreach (DirectoryInfo folder in folders.Reverse())
                    {
                        foreach (FileInfo file in folder.GetFiles("*"))
                        {
                            // 파일 속성을 Normal
                            file.Attributes = FileAttributes.Normal;
                            // The short sleeps pace the progress reports to subscribers.
                            Thread.Sleep(1);
                            if (this.CallbackProgressDeleteSessionThread != null)
                            {
                                this.CallbackProgressDeleteSessionThread(count / total);
                            }
                            count++;
                        }
                        // 폴더 속성을 Normal
                        folder.Attributes = FileAttributes.Normal;
                        Thread.Sleep(WAIT_INTERVAL_MS);
                        if (this.CallbackProgressDeleteSessionThread != null)
                        {
                            this.CallbackProgressDeleteSessionThread(count / total);
                        }
                        count++;
                    }
                }
                else
                {
                    foreach (FileInfo file in dirInfo.GetFiles("*"))
                    {
                        // 파일 속성을 Normal
                        file.Attributes = FileAttributes.Normal;
                        Thread.Sleep(1);
                        if (this.CallbackProgressDeleteSessionThread != null)
                        {
                           this.CallbackProgressDeleteSessionThread(count / total);
                        }
                        count++;
                    }
                }

                // 선택한 세션 폴더 속성을 Normal
                dirInfo.Attributes = FileAttributes.Normal;

                // A failed delete does not stop the method; bResult carries the failure to the
                // error event below.
                if (!DeleteDirectory(dirInfo.FullName))
                {
                    bResult = false;
                    //세션 폴더 파일 삭제 실패
                }

                Thread.Sleep(WAIT_INTERVAL_MS);

                // The list is computed only after the session folder is gone. It is built from the
                // session path, the summary root and the original root.
                List<string> deleteOriginPathList = VSMCacheManager.GetDeleteOriginPathList(dirPath, this.VideoSummaryDirInfo.FullName, this.OriginalDirInfo);
                foreach (string deleteFile in deleteOriginPathList)
                {
                    if (!DeleteFile(deleteFile))
                    {
                        bResult = false;
                        //원본 파일 삭제 실패
                    }
                }

                // Raised even when some deletions failed; an error event follows in that case.
                if (this.CallbackCompleteDeleteSessionThread != null)
                {
                    this.CallbackCompleteDeleteSessionThread(dirInfo.Name);
                }

                if (!bResult)
                {
                    this.CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FILE_DELETE_FAIL, "[VSM][Thread_DeleteSession] ERROR : Delete file Fail. (DirPath = " + dirPath + ")");
                }
            }
            catch (Exception ex)
            {
                if (this.CallbackErrorfromVSL != null)
                {
                    this.CallbackErrorfromVSL(ResultCode.ERROR_FAIL, ex.Message);
                }
                Trace.WriteLine("[VSM][Thread_DeleteSession] ERROR : Delete Session (Msg=" + ex.Message + ", DirPath = " + dirPath + ")");
            }
        }

        /// <summary>
        /// 지정된 Working 폴더 안에 정보 모두 삭제하기용 스레드.
        /// </summary>
        /// <param name="obj">검사하는 working 폴더</param>
        private void Thread_DeleteAllThread(object obj)
        {
            // Applies the same scheme as Thread_DeleteSession to both roots. Progress is counted
            // against the combined item total of whichever roots exist.
            string dirPath = obj as string;
            if (string.IsNullOrEmpty(dirPath))
            {
                if (this.CallbackErrorfromVSL != null)
                {
                    this.CallbackErrorfromVSL(ResultCode.ERROR_FAIL, "[VSM][Thread_DeleteAllThread] ERROR : Delete All Sessions Fail. (WorkingDir = " + dirPath + ")");
                }
                return;
            }

            // dirPath has the two fixed root names appended, matching the layout SetWorkingDir
            // builds.
            string originalDirPath = string.Format("{0}\\OriginalFiles\\", dirPath);
            string summaryDirPath = string.Format("{0}\\VideoSummaryFiles\\", dirPath);
            DirectoryInfo originalDirInfo = VideoSummaryUtil.CheckDirPath(originalDirPath);
            DirectoryInfo summaryDirInfo = VideoSummaryUtil.CheckDirPath(summaryDirPath);
            int total = 0;
            float count = 1.0f;
            bool bResult = true;

            try
            {
                if (Directory.Exists(originalDirPath))
                {
                    total += VideoSummaryUtil.GetTotalCountFile_N_Dir(originalDirInfo);
                }
                if (Directory.Exists(summaryDirPath))
                {
                    total += VideoSummaryUtil.GetTotalCountFile_N_Dir(summaryDirInfo);
                }

                if (Directory.Exists(originalDirPath))
                {
                    DirectoryInfo[] originalFolders = originalDirInfo.GetDirectories("*", SearchOption.AllDirectories);

                    foreach (DirectoryInfo originalFolder in originalFolders.Reverse())
                    {
                        foreach (FileInfo file in originalFolder.GetFiles("*"))
                        {
                            // 파일 속성을 Normal
                            file.Attributes = FileAttributes.Normal;
                            Thread.Sleep(1);

                            if (this.CallbackProgressDeleteAllThread != null)
                            {
                                this.CallbackProgressDeleteAllThread(count / total);
                            }
                            count++;
                        }
                        // 폴더 속성을 Normal
                        originalFolder.Attributes = FileAttributes.Normal;
                        Thread.Sleep(WAIT_INTERVAL_MS);

                        if (this.CallbackProgressDeleteAllThread != null)
                        {
                            this.CallbackProgressDeleteAllThread(count / total);
                        }
                        count++;
                    }

                    // 선택한 세션 폴더 속성을 Normal
                    originalDirInfo.Attributes = FileAttributes.Normal;

                    // This extra step counts the root folder itself, just before it is deleted.
                    count++;

                    if (!DeleteDirectory(originalDirInfo.FullName))
                    {
                        bResult = false;
                        //오리지널 폴더 안에 파일 삭제 실패
                    }
                    Thread.Sleep(WAIT_INTERVAL_MS);


                }
                if (Directory.Exists(summaryDirPath))
                {
                    DirectoryInfo[] summaryFolders = summaryDirInfo.GetDirectories("*", SearchOption.AllDirectories);

                    foreach (DirectoryInfo summaryDir in summaryFolders.Reverse())
                    {
                        foreach (FileInfo file in summaryDir.GetFiles("*"))
                        {
                            // 파일 속성을 Normal
                            file.Attributes = FileAttributes.Normal;
                            Thread.Sleep(1);

                            if (this.CallbackProgressDeleteAllThread != null)
                            {
                                this.CallbackProgressDeleteAllThread(count / total);
                            }
                            count++;
                        }
                        // 폴더 속성을 Normal
                        summaryDir.Attributes = FileAttributes.Normal;
                        Thread.Sleep(WAIT_INTERVAL_MS);

                        if (this.CallbackProgressDeleteAllThread != null)
                        {
                            this.CallbackProgressDeleteAllThread(count / total);
                        }
                        count++;
                    }

                    // 선택한 세션 폴더 속성을 Normal
                    summaryDirInfo.Attributes = FileAttributes.Normal;

                    count++;

                    if (!DeleteDirectory(summaryDirInfo.FullName))
                    {
                        bResult = false;
                        //서머리 폴더 안에 파일 삭제 실패
                    }
                    Thread.Sleep(WAIT_INTERVAL_MS);
                }
                
                // Raised with the working folder path whether or not every deletion succeeded.
                if (this.CallbackCompleteDeleteAllThread != null)
                {
                    this.CallbackCompleteDeleteAllThread(dirPath);
                }

                if (!bResult)
                {
                    this.CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FILE_DELETE_FAIL, "[VSM][Thread_DeleteAllThread] ERROR : Delete file Fail. (DirPath = " + dirPath + ")");
                }
            }
            catch (Exception ex)
            {
                if (this.CallbackErrorfromVSL != null)
                {
                    this.CallbackErrorfromVSL(ResultCode.ERROR_FAIL, ex.Message);
                }
                Trace.WriteLine("[VSM][Thread_DeleteAllThread] ERROR : DeleteAll fail (Msg = " + ex.Message + ", DirPath = " + dirPath + ")");
            }
        }

        /// <summary>
        /// 현재 세션의 폴더 경로를 가져오는 함수.
        /// </summary>
        /// <returns></returns>
        public string CurrentSessionFullPath()
        {
            // Needs an open session. With none, CurrentSessionInfo is null and this throws.
            string currSessionDirName = CurrentSessionInfo.SessionName;
            string currSessionDirPath = string.Format("{0}{1}\\", SessionCamDirInfo.FullName, currSessionDirName);
            return currSessionDirPath;
        }
        
        /// <summary>
        /// 완료된 서머리를 인코딩하여 exe로 만드는 함수.
        /// </summary>
        /// <param name="destPath">exe 파일의 경로</param>
        /// <param name="viewerPath">플레이어 경로</param>
        /// <returns></returns>
        public ResultCode ExportResultVideo(string destPath, string viewerPath)
        {
            // Finds the last dot of destPath to derive a second file name with the .exe extension;
            // for example, "C:\out\a.data" gives "C:\out\a.exe". A path without a dot, or whose
            // only dot is at index 0, is rejected.
            string PreDestPath = "";
            int lastDotIndex = 0;

            //입력받은 destpath  확장명 data로 치환
            for(int i = destPath.Count() - 1; i >= 0; i--)
            {
                if(destPath[i] == '.')
                {
                    lastDotIndex = i;               
                    break;
                }
            }

            if(lastDotIndex <= 0)
            {
                Trace.WriteLine("[VSM][ExportResultVideo][Invalid FilePath] " + destPath);
                return ResultCode.ERROR_EXPORT_SEC_FAIL;
            }

            PreDestPath = destPath.Substring(0, lastDotIndex) + ".exe";
            
            try
            {
                // Any existing destPath and any existing .exe file are removed before the export
                // starts.
                if (File.Exists(destPath))
                {
                    File.Delete(destPath);
                }

                if (File.Exists(PreDestPath))
                {
                    File.Delete(PreDestPath);
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("[VSM][ExportResultVideo][File Delete] " + e.ToString());
                return ResultCode.ERROR_EXPORT_SEC_FAIL;
            }

            // The open session's folder is the export source. Progress comes back through
            // ProgressExportCallback.
            return VSLW.VSWExportSEC(CurrentSessionDirInfo.FullName, destPath, viewerPath);
        }

        /// <summary>
        /// 서머리 병합 작업을 중단하는 함수.
        /// </summary>
        /// <returns>병합 중단 성공 유무</returns>
        public ResultCode CancelSessionExport()
        {
            // Forwarded to the wrapper unchanged.
            return VSLW.VSWCancelExport();
        }

        /// <summary>
        /// 지정된 위치부터 재생을 시작.
        /// </summary>
        /// <param name="startTimeSec">시작 시간</param>
        /// <param name="speed">재생 속도 -1 ~ 1</param>
        /// <returns></returns>
        public ResultCode PlaybackVideoFrame(int startTimeSec, float speed)
        {
            // The named mutex keeps two play requests from interleaving their stop and start. The
            // current worker is stopped first, the block flag is cleared for the new run, and the
            // start is queued to the thread pool, where Thread_RunPlaybackWorker waits for the
            // worker to be free. SUCCESS_OK is returned once queued, before playback begins.
            muPlayback.WaitOne();

            PlaybackArgs argument = new PlaybackArgs(startTimeSec, speed);
            StopVideoFrame();
            IsBlockFrameCallback = false;
            ThreadPool.QueueUserWorkItem(Thread_RunPlaybackWorker, argument);

            muPlayback.ReleaseMutex();
            return ResultCode.SUCCESS_OK;
        }

        /// <summary>
        /// 비디오 재생을 중지.
        /// </summary>
        /// <returns></returns>
        public ResultCode StopVideoFrame()
        {
            // Called from callers, from CancelSummary, from PlaybackVideoFrame and from
            // VideoFrameCallback on the wrapper's thread. The named mutex serialises these calls.
            muStopVideo.WaitOne();
            // The flag and IDLE are set before cancelling so the worker's frame-wait and buffering
            // loops end on their next check instead of at a timeout.
            IsBlockFrameCallback = true;
            PlayState = Play_State.IDLE;

            if (PlaybackWorker.IsBusy)
            {
                int loop = 0;
                PlaybackWorker.CancelAsync();
                // Waits up to 1000 polls of 10 ms, about 10 s, for the worker to finish.
                while (PlaybackWorker.IsBusy && (++loop) < 1000)
                {
                    Thread.Sleep(WAIT_INTERVAL_MS);
                }
                if (loop >= 1000)
                {
                    Trace.WriteLine("CancelAsync 실패 (StopVideoFrame)");
                }
                PlaybackWorker.Dispose();
            }

            muStopVideo.ReleaseMutex();
            return ResultCode.SUCCESS_OK;
        }

        /// <summary>
        /// 재생을 위한 스레드의 워카를 초기화하는 함수.
        /// </summary>
        private void InitPlaybackWorker()
        {
            // Called once, from the constructor. Adding these handlers again would run each of
            // them twice per play.
            PlaybackWorker.DoWork += new DoWorkEventHandler(PlaybackWorker_DoWork);
            PlaybackWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(PlaybackWorker_RunWorkerCompleted);
            PlaybackWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// 시작 시간, 재생 속도에 대한 정보를 설정하여 비디오 재생을 진행하는 함수.
        /// </summary>
        /// <param name="args"></param>
        private void RunPlaybackWorker(PlaybackArgs args)
        {
            try
            {
                // PLAYBACK is set only when no summary is running, so VIDEO_SUMMARY keeps the
                // setters locked during playback.
                if (VSMState != VSM_State.VIDEO_SUMMARY)
                {
                    VSMState = VSM_State.PLAYBACK;
                }
                // PLAY is set before the worker starts, so a frame answer that arrives first is
                // handled as playing.
                PlayState = Play_State.PLAY;
                // RunWorkerAsync throws InvalidOperationException if the worker is still busy; the
                // message box below shows that error.
                PlaybackWorker.RunWorkerAsync(args);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 재생을 위한 스레드가 백그라운드에서 수행하는 함수.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlaybackWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Main playback loop, on the worker thread. Each round requests the frame at the
            // current position, waits for VideoFrameCallback to signal, sleeps for the rest of a
            // 100 ms frame, and advances the position by 100 ms times the speed. When the answer
            // left the state at WAIT, the round buffers instead until enough summary exists, then
            // requests the same position again.
            PlaybackArgs args = (PlaybackArgs)e.Argument;

            TimeSpan defaultFrameField = TimeSpan.FromMilliseconds(100);
            // Start position, in milliseconds.
            TimeSpan playFrameValue = TimeSpan.FromMilliseconds(args.StartTimeSec);
            // Needs an open session. SummaryLength is read here as milliseconds.
            TimeSpan playEndFrameValue = TimeSpan.FromMilliseconds(CurrentSessionInfo.SummaryLength);

            DateTime startTime = DateTime.Now;
            DateTime endTime = DateTime.Now;

            // Flag
            bool isPlaybackEnd = false;
            bool isPlaybackStop = false;

            while (!PlaybackWorker.CancellationPending)
            {
                int playFrameIntValue = Convert.ToInt32(playFrameValue.TotalMilliseconds);

                // Frame 요청
                VSLW.VSWGetSummaryFrame(playFrameIntValue);

                startTime = DateTime.Now;

                // Wait event ready or cancel event
                bool isSet = false;
                bool isWaitBuffering = false;
                int loop = 0;
                // The wait ends when a frame answer arrives, when a stop or cancel is seen, or
                // after more than PLAYBACK_TIME_OUT rounds of 100 ms waits.
                while (!isSet && !IsBlockFrameCallback && !(PlaybackWorker.CancellationPending))
                {
                    loop++;
                    if (loop > PLAYBACK_TIME_OUT)
                    {
                        isSet = true;
                    }
                    else if (PlaybackAutoResetEvent.WaitOne(defaultFrameField, true))
                    {
                        isSet = true;
                        endTime = DateTime.Now;
                    }
                }

                // A stop request ends the loop before anything else is checked, including the
                // timeout.
                if(PlaybackWorker.CancellationPending || IsBlockFrameCallback)
                {
                    break;
                }

                // Time out !!!
                if (loop > PLAYBACK_TIME_OUT)
                {
                    // After a timeout the round counts as done, and playback advances as if a
                    // frame had arrived.
                    Trace.WriteLine("[VSM][PlaybackWorker_DoWork] TIME_OUT : " + PLAYBACK_TIME_OUT + "ms");
                    if (PlaybackWorker.CancellationPending)
                    {
                        Trace.WriteLine("[VSM][PlaybackWorker_DoWork] Playback Canceled..");
                        break;
                    }
                    else
                    {
                        endTime = DateTime.Now;
                    }
                }

                // Time from request to answer; it decides how much of the 100 ms frame remains to
                // sleep.
                TimeSpan elapseTime = endTime - startTime;

                int msSleepTime;

                // Buffering ...
                if (PlayState == Play_State.WAIT)
                {
                    TimeSpan bufferingTimeSpan;
                    // Going forward, buffering lasts until progress reaches the stall time plus
                    // 10000 ms times the speed. For example, stalled at 30000 ms at speed 1,
                    // playback waits for progress 40000. Backward or zero speed sets the target to
                    // 0, which the next progress report meets at once.
                    if(0.0f < args.Speed)
                    {
                        bufferingTimeSpan = TimeSpan.FromMilliseconds(SummaryProgressValue.TotalMilliseconds + BUFFERING_DURATION_MS * args.Speed);
                        EscapeBufferingProgressValue = bufferingTimeSpan;
                    }
                    else
                    {
                        bufferingTimeSpan = TimeSpan.FromMilliseconds(0);
                        EscapeBufferingProgressValue = bufferingTimeSpan;
                    }
                    PlayState = Play_State.BUFFERING;
                    while (!isWaitBuffering && !PlaybackWorker.CancellationPending)
                    {
                        // A summary that is no longer being produced sends no more progress, so
                        // playback goes on, as CompleteSummaryCallback lets it.
                        if (VSMState != VSM_State.VIDEO_SUMMARY && PlayState == Play_State.BUFFERING)
                        {
                            PlayState = Play_State.PLAY;
                        }
                        // IDLE also ends the wait; StopVideoFrame sets it.
                        if (PlayState == Play_State.PLAY || PlayState == Play_State.IDLE)
                        {
                            isWaitBuffering = true;
                        }
                        Thread.Sleep(WAIT_INTERVAL_MS);
                    }
                    if (PlaybackWorker.CancellationPending)
                    {
                        break;
                    }
                    // continue skips the advance, so the position that stalled is requested again.
                    continue;
                }
                else
                {
                    if (elapseTime < defaultFrameField)
                    {
                        // Sleeps for the remainder of the frame. An answer after 30 ms leaves 70
                        // ms, keeping frame requests about 100 ms apart.
                        msSleepTime = Convert.ToInt32((defaultFrameField - elapseTime).TotalMilliseconds);
                        // Convert.ToInt32 rounds the speed to a whole number. Speed 1 moves
                        // forward 100 ms, -1 moves back 100 ms, and 2 moves forward 200 ms.
                        playFrameValue += TimeSpan.FromTicks(defaultFrameField.Ticks * Convert.ToInt32(args.Speed));
                        Thread.Sleep(msSleepTime);
                    }
                    else
                    {
                        // An answer slower than one frame gets no sleep, but the position still
                        // advances one step.
                        playFrameValue += TimeSpan.FromTicks(defaultFrameField.Ticks * Convert.ToInt32(args.Speed));
                    }
                }

                // The position is clamped to the end only once per run. Later rounds move it past
                // the end again, and an end-frame answer outside the summary then makes
                // VideoFrameCallback call StopVideoFrame. The start of the summary is clamped the
                // same way for backward play.
                if (!isPlaybackEnd && playFrameValue >= playEndFrameValue)
                {
                    playFrameValue = playEndFrameValue;
                    isPlaybackEnd = true;
                }
                else if (playFrameValue < TimeSpan.Zero && !isPlaybackStop)
                {
                    playFrameValue = TimeSpan.Zero;
                    isPlaybackStop = true;
                }
            }

            // Break... on Cancel Async...
            if (PlaybackWorker.CancellationPending)
            {
                // Marks the run as cancelled for RunWorkerCompleted.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 비디오 재생을 위한 백그라운드 스레드 워커가 끝났을 때 호출되는 함수.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlaybackWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Returns PLAYBACK to IDLE, but leaves VIDEO_SUMMARY in place if a summary started
            // meanwhile.
            if (VSMState != VSM_State.VIDEO_SUMMARY)
            {
                VSMState = VSM_State.IDLE;
            }
            PlayState = Play_State.IDLE;
        }

        /// <summary>
        /// 재생을 위한 스레드를 생성하여 재생을 진행하는 함수.
        /// </summary>
        /// <param name="obj"></param>
        private void Thread_RunPlaybackWorker(object obj)
        {
            // Runs on the thread pool. If the worker is still busy, it is cancelled and polled for
            // up to about 10 s, and only then is the new run started. loop stays 0 when the worker
            // was already free, so the start always happens in that case.
            PlaybackArgs argument = (PlaybackArgs)obj;
            int loop = 0;
            if (PlaybackWorker.IsBusy)
            {
                PlaybackWorker.CancelAsync();
                while (PlaybackWorker.IsBusy && (++loop) < 1000)
                {
                    Thread.Sleep(WAIT_INTERVAL_MS);
                }
            }
            if (loop < 1000)
            {
                RunPlaybackWorker(argument);
            }
            else
            {
                Trace.WriteLine("PlaybackWorker 소멸 실패(Thread_RunPlaybackWorker)");
            }
        }

        /// <summary>
        /// 비디오 재생 구간, Camera 번, OverlapTrackId를 넘겨주어 새로운 세션을 생성하는 함수.
        /// </summary>
        /// <param name="timeSection">아이템의 재생 구간 시간</param>
        /// <param name="cameraNum">아이템의 카메라 넘버</param>
        /// <param name="OverlapTrackId">아이템의 겹치는 Id</param>
        /// <param name="sessionName">세션 이름</param>
        /// <returns>세션의 생성 성공 여부</returns>
        public ResultCode CreateSession(TimeSection timeSection, int cameraNum, int overlapTrackId, out string sessionName)
        {
            // Argument checks that fail leave the current session untouched; once past them,
            // CloseSession drops the current session. SetWorkingDir must have run first, because
            // OriginalDirInfo and VideoSummaryDirInfo are read below.
            if (timeSection == null)
            {
                Trace.WriteLine("[VSM][CreateSession] timeSection is null!");
                sessionName = "";
                return ResultCode.ERROR_FAIL;
            }
            if (cameraNum < 0)
            {
                Trace.WriteLine("[VSM][CreateSession] cameraNum is " + cameraNum);
                sessionName = "";
                return ResultCode.ERROR_FAIL;
            }
            if (overlapTrackId < 0)
            {
                Trace.WriteLine("[VSM][CreateSession] overlapTrackId is " + overlapTrackId);
                sessionName = "";
                return ResultCode.ERROR_FAIL;
            }

            CloseSession();

            Trace.WriteLine("[VSM][CreateSession] Called!");
            // The new session info is assigned before its folders are resolved, so a folder
            // failure below still leaves it as the current session.
            CurrentSessionInfo = new SessionInfo();
            CurrentSessionInfo.OriginTimeInfo = timeSection;
            CurrentSessionInfo.CameraNumber = cameraNum.ToString();
            CurrentSessionInfo.OverlapTrackId = overlapTrackId;

            string startTimeStr = VideoSummaryUtil.GetStringOfDateTime(CurrentSessionInfo.OriginTimeInfo.StartTime);
            string endTimeStr = VideoSummaryUtil.GetStringOfDateTime(CurrentSessionInfo.OriginTimeInfo.EndTime);

            // The camera folder is resolved under both roots, named by GetCameraDirName.
            string originCameraDirPath = string.Format("{0}{1}\\", OriginalDirInfo.FullName, VideoSummaryUtil.GetCameraDirName(cameraNum.ToString()));
            string saveCameraDirPath = string.Format("{0}{1}\\", VideoSummaryDirInfo.FullName, VideoSummaryUtil.GetCameraDirName(cameraNum.ToString()));

            OriginalCamDirInfo = VideoSummaryUtil.CheckDirPath(originCameraDirPath);
            if (OriginalCamDirInfo == null)
            {
                Trace.WriteLine("[VSM][CreateSession] OriginalCamDirInfo is null!");
                sessionName = null;
                return ResultCode.ERROR_FAIL;
            }
            SessionCamDirInfo = VideoSummaryUtil.CheckDirPath(saveCameraDirPath);
            if (SessionCamDirInfo == null)
            {
                Trace.WriteLine("[VSM][CreateSession] SessionCamDirInfo is null!");
                sessionName = null;
                return ResultCode.ERROR_FAIL;
            }

            // The overlap id becomes a folder name under the original camera folder, which holds
            // the Meta and Video folders.
            string overlapTrackIdDirName = VideoSummaryUtil.GetOverlapTrackIdDirName(overlapTrackId);
            string originOverlapTrackIdDirPath = string.Format("{0}{1}\\", OriginalCamDirInfo.FullName, overlapTrackIdDirName);

            OriginalOverlapIdDirInfo = VideoSummaryUtil.CheckDirPath(originOverlapTrackIdDirPath);
            if (OriginalOverlapIdDirInfo == null)
            {
                Trace.WriteLine("[VSM][CreateSession] OriginalOverlapIdDirInfo is null!");
                sessionName = null;
                return ResultCode.ERROR_FAIL;
            }
            string originMetaDirPath = string.Format("{0}Meta\\",OriginalOverlapIdDirInfo.FullName);
            string originVideoDirPath = string.Format("{0}Video\\", OriginalOverlapIdDirInfo.FullName);
            OriginalMetaDirInfo = VideoSummaryUtil.CheckDirPath(originMetaDirPath);
            if (OriginalMetaDirInfo == null)
            {
                Trace.WriteLine("[VSM][CreateSession] OriginalMetaDirInfo is null!");
                sessionName = null;
                return ResultCode.ERROR_FAIL;
            }
            OriginalVideoDirInfo = VideoSummaryUtil.CheckDirPath(originVideoDirPath);
            if (OriginalVideoDirInfo == null)
            {
                Trace.WriteLine("[VSM][CreateSession] OriginalVideoDirInfo is null!");
                sessionName = null;
                return ResultCode.ERROR_FAIL;
            }


            // The order number separates sessions that share camera, times and overlap id. It is
            // taken from the folders that already exist under the summary camera folder.
            int sessionOrderNum = VideoSummaryUtil.GetSessionOrderNum(SessionCamDirInfo, startTimeStr, endTimeStr, overlapTrackIdDirName);

            // The name joins the camera folder name, start, end, overlap folder name and order
            // number with underscores. SetSession and GetSessionPath later recover the camera
            // number and overlap id from this name.
            CurrentSessionInfo.SessionName = string.Format("{0}_{1}_{2}_{3}_{4}", VideoSummaryUtil.GetCameraDirName(cameraNum.ToString()), startTimeStr, endTimeStr, overlapTrackIdDirName, sessionOrderNum);
            sessionName = CurrentSessionInfo.SessionName;

            string currSessionDirPath = string.Format("{0}{1}\\", SessionCamDirInfo.FullName, CurrentSessionInfo.SessionName);

            CurrentSessionDirInfo = VideoSummaryUtil.CheckDirPath(currSessionDirPath);
            if (CurrentSessionDirInfo == null)
            {
                Trace.WriteLine("[VSM][CreateSession] CurrentSessionDirInfo is null!");
                sessionName = null;
                return ResultCode.ERROR_FAIL;
            }

            // The wrapper is told to write results into the session folder and to summarise the
            // given time span. The XML is saved only if both calls succeed; a wrapper failure is
            // returned as is, with the session left open.
            ResultCode result = VSLW.VSWSetResultPath(CurrentSessionDirInfo.FullName);
            if (result == ResultCode.SUCCESS_OK)
            {
                result = VSLW.VSWSetSummaryTime(timeSection.StartTime, timeSection.EndTime);
            }

            if (result == ResultCode.SUCCESS_OK)
            {
                if (!SaveCurrentSessionInfo())
                {
                    Trace.WriteLine("[VSM][CreateSession] SaveCurrentSessionInfo is false!");
                    sessionName = null;
                    return ResultCode.ERROR_FAIL;
                }
            }

            return result;
        }

        /// <summary>
        /// 비디오 재생 구간, Camera 번, OverlapTrackId를 넘겨 주어 새로운 세션을 생성하는 함수.
        /// </summary>
        /// <param name="timeSection">아이템의 재생 구간 시간</param>
        /// <param name="cameraNum">아이템의 카메라 넘버</param>
        /// <param name="OverlapTrackId">아이템의 겹치는 Id</param>
        /// <param name="sessionName">세션 이름</param>
        /// <returns>세션의 생성 성공 여부</returns>
        public ResultCode CreateSession(TimeSection timeSection, string cameraNum, int overlapTrackId, out string sessionName)
        {
            // Same steps as the int overload, with the camera number kept as text. Only an empty
            // string is rejected here.
            if (timeSection == null)
            {
                Trace.WriteLine("[VSM][CreateSession] timeSection is null!");
                sessionName = "";
                return ResultCode.ERROR_FAIL;
            }
            if (cameraNum == string.Empty)
            {
                Trace.WriteLine("[VSM][CreateSession] cameraNum is " + cameraNum);
                sessionName = "";
                return ResultCode.ERROR_FAIL;
            }
            if (overlapTrackId < 0)
            {
                Trace.WriteLine("[VSM][CreateSession] overlapTrackId is " + overlapTrackId);
                sessionName = "";
                return ResultCode.ERROR_FAIL;
            }

            CloseSession();

            Trace.WriteLine("[VSM][CreateSession] Called!");
            CurrentSessionInfo = new SessionInfo();
            CurrentSessionInfo.OriginTimeInfo = timeSection;
            CurrentSessionInfo.CameraNumber = cameraNum;
            CurrentSessionInfo.OverlapTrackId = overlapTrackId;

            string startTimeStr = VideoSummaryUtil.GetStringOfDateTime(CurrentSessionInfo.OriginTimeInfo.StartTime);
            string endTimeStr = VideoSummaryUtil.GetStringOfDateTime(CurrentSessionInfo.OriginTimeInfo.EndTime);

            string originCameraDirPath = string.Format("{0}{1}\\", OriginalDirInfo.FullName, VideoSummaryUtil.GetCameraDirName(cameraNum));
            string saveCameraDirPath = string.Format("{0}{1}\\", VideoSummaryDirInfo.FullName, VideoSummaryUtil.GetCameraDirName(cameraNum));

            OriginalCamDirInfo = VideoSummaryUtil.CheckDirPath(originCameraDirPath);
            if (OriginalCamDirInfo == null)
            {
                Trace.WriteLine("[VSM][CreateSession] OriginalCamDirInfo is null!");
                sessionName = null;
                return ResultCode.ERROR_FAIL;
            }
            SessionCamDirInfo = VideoSummaryUtil.CheckDirPath(saveCameraDirPath);
            if (SessionCamDirInfo == null)
            {
                Trace.WriteLine("[VSM][CreateSession] SessionCamDirInfo is null!");
                sessionName = null;
                return ResultCode.ERROR_FAIL;
            }

            string overlapTrackIdDirName = VideoSummaryUtil.GetOverlapTrackIdDirName(overlapTrackId);
            string originOverlapTrackIdDirPath = string.Format("{0}{1}\\", OriginalCamDirInfo.FullName, overlapTrackIdDirName);

            OriginalOverlapIdDirInfo = VideoSummaryUtil.CheckDirPath(originOverlapTrackIdDirPath);
            if (OriginalOverlapIdDirInfo == null)
            {
                Trace.WriteLine("[VSM][CreateSession] OriginalOverlapIdDirInfo is null!");
                sessionName = null;
                return ResultCode.ERROR_FAIL;
            }
            string originMetaDirPath = string.Format("{0}Meta\\", OriginalOverlapIdDirInfo.FullName);
            string originVideoDirPath = string.Format("{0}Video\\", OriginalOverlapIdDirInfo.FullName);
            OriginalMetaDirInfo = VideoSummaryUtil.CheckDirPath(originMetaDirPath);
            if (OriginalMetaDirInfo == null)
            {
                Trace.WriteLine("[VSM][CreateSession] OriginalMetaDirInfo is null!");
                sessionName = null;
                return ResultCode.ERROR_FAIL;
            }
            OriginalVideoDirInfo = VideoSummaryUtil.CheckDirPath(originVideoDirPath);
            if (OriginalVideoDirInfo == null)
            {
                Trace.WriteLine("[VSM][CreateSession] OriginalVideoDirInfo is null!");
                sessionName = null;
                return ResultCode.ERROR_FAIL;
            }


            int sessionOrderNum = VideoSummaryUtil.GetSessionOrderNum(SessionCamDirInfo, startTimeStr, endTimeStr, overlapTrackIdDirName);

            // The name is built in the same layout as the int overload, so both overloads produce
            // names that SetSession can parse.
            CurrentSessionInfo.SessionName = string.Format("{0}_{1}_{2}_{3}_{4}", VideoSummaryUtil.GetCameraDirName(cameraNum), startTimeStr, endTimeStr, overlapTrackIdDirName, sessionOrderNum);
            sessionName = CurrentSessionInfo.SessionName;

            string currSessionDirPath = string.Format("{0}{1}\\", SessionCamDirInfo.FullName, CurrentSessionInfo.SessionName);

            CurrentSessionDirInfo = VideoSummaryUtil.CheckDirPath(currSessionDirPath);
            if (CurrentSessionDirInfo == null)
            {
                Trace.WriteLine("[VSM][CreateSession] CurrentSessionDirInfo is null!");
                sessionName = null;
                return ResultCode.ERROR_FAIL;
            }

            // Same wrapper setup and save as the int overload.
            ResultCode result = VSLW.VSWSetResultPath(CurrentSessionDirInfo.FullName);
            if (result == ResultCode.SUCCESS_OK)
            {
                result = VSLW.VSWSetSummaryTime(timeSection.StartTime, timeSection.EndTime);
            }

            if (result == ResultCode.SUCCESS_OK)
            {
                if (!SaveCurrentSessionInfo())
                {
                    Trace.WriteLine("[VSM][CreateSession] SaveCurrentSessionInfo is false!");
                    sessionName = null;
                    return ResultCode.ERROR_FAIL;
                }
            }

            return result;
        }

        /// <summary>
        /// 기존의 세션을 선택하여 세션을 변경할 때 호출되는 함수.
        /// </summary>
        /// <param name="sessionName">세션 이름</param>
        /// <returns>세션 변경 성공 여부</returns>
        public ResultCode SetSession(string sessionName)
        {
            // Switches to an existing session folder. The current session is saved first, and a
            // failed save aborts before anything changes.
            Trace.WriteLine("[VSM][SetSession] Called!");

            if (CurrentSessionInfo != null)
            {
                if (!SaveCurrentSessionInfo())
                {
                    Trace.WriteLine("[VSM][SetSession] SaveCurrentSessionInfo is false! (sessionName" + sessionName + ")");
                    return ResultCode.ERROR_FAIL;
                }
            }
            // The camera number and overlap id are parsed back out of the session name built by
            // CreateSession.
            string cameraNum = VideoSummaryUtil.GetCameraNumFromSessionName(sessionName);
            if (cameraNum == string.Empty)
            {
                Trace.WriteLine("[VSM][SetSession] GetCameraNumFromSessionName is -1! (sessionName" + sessionName + ")");
                return ResultCode.ERROR_FAIL;
            }
            int overlapTrackId = VideoSummaryUtil.GetOverlapTrackIdFromSessionName(sessionName);
            if (overlapTrackId < 0)
            {
                Trace.WriteLine("[VSM][SetSession] GetOverlapTrackIdFromSessionName is -1! (sessionName" + sessionName + ")");
                return ResultCode.ERROR_FAIL;
            }

            // The working folder must have been set through SetWorkingDir or GetSessions.
            if (OriginalDirInfo == null)
            {
                Trace.WriteLine("[VSM][SetSession] OriginalDirInfo is null! (sessionName" + sessionName + ")");
                return ResultCode.ERROR_FAIL;
            }
            if (VideoSummaryDirInfo == null)
            {
                Trace.WriteLine("[VSM][SetSession] VideoSummaryDirInfo is null! (sessionName" + sessionName + ")");
                return ResultCode.ERROR_FAIL;
            }

            string originCameraDirPath = string.Format("{0}{1}\\", OriginalDirInfo.FullName, VideoSummaryUtil.GetCameraDirName(cameraNum));
            string saveCameraDirPath = string.Format("{0}{1}\\", VideoSummaryDirInfo.FullName, VideoSummaryUtil.GetCameraDirName(cameraNum));

            OriginalCamDirInfo = VideoSummaryUtil.CheckDirPath(originCameraDirPath);
            if (OriginalCamDirInfo == null)
            {
                Trace.WriteLine("[VSM][SetSession] OriginalCamDirInfo is null! (sessionName" + sessionName + ")");
                return ResultCode.ERROR_FAIL;
            }
            SessionCamDirInfo = VideoSummaryUtil.CheckDirPath(saveCameraDirPath);
            if (SessionCamDirInfo == null)
            {
                Trace.WriteLine("[VSM][SetSession] SessionCamDirInfo is null! (sessionName" + sessionName + ")");
                return ResultCode.ERROR_FAIL;
            }

            string originOverlapTrackIdDirPath = string.Format("{0}{1}\\", OriginalCamDirInfo.FullName, VideoSummaryUtil.GetOverlapTrackIdDirName(overlapTrackId));
            OriginalOverlapIdDirInfo = VideoSummaryUtil.CheckDirPath(originOverlapTrackIdDirPath);
            if (OriginalOverlapIdDirInfo == null)
            {
                Trace.WriteLine("[VSM][SetSession] OriginalOverlapIdDirInfo is null! (sessionName" + sessionName + ")");
                return ResultCode.ERROR_FAIL;
            }
            string originMetaDirPath = string.Format("{0}Meta\\", OriginalOverlapIdDirInfo.FullName);
            string originVideoDirPath = string.Format("{0}Video\\", OriginalOverlapIdDirInfo.FullName);
            OriginalMetaDirInfo = VideoSummaryUtil.CheckDirPath(originMetaDirPath);
            if (OriginalMetaDirInfo == null)
            {
                Trace.WriteLine("[VSM][SetSession] OriginalMetaDirInfo is null! (sessionName" + sessionName + ")");
                return ResultCode.ERROR_FAIL;
            }
            OriginalVideoDirInfo = VideoSummaryUtil.CheckDirPath(originVideoDirPath);
            if (OriginalVideoDirInfo == null)
            {
                Trace.WriteLine("[VSM][SetSession] OriginalVideoDirInfo is null! (sessionName" + sessionName + ")");
                return ResultCode.ERROR_FAIL;
            }

            // The session folder is the summary camera folder plus the session name itself.
            string currSessionDirPath = string.Format("{0}{1}\\", SessionCamDirInfo.FullName, sessionName);

            CurrentSessionDirInfo = VideoSummaryUtil.CheckDirPath(currSessionDirPath);
            if (CurrentSessionDirInfo == null)
            {
                Trace.WriteLine("[VSM][SetSession] CurrentSessionDirInfo is null! (sessionName" + sessionName + ")");
                return ResultCode.ERROR_FAIL;
            }
            if (CurrentSessionDirInfo != null){
                string sessionInfoPath = string.Format("{0}SessionInfo.xml", CurrentSessionDirInfo.FullName);
                // The session info comes from the folder's SessionInfo.xml. A missing or
                // unreadable file fails here, after the folder fields have already been replaced.
                CurrentSessionInfo = VideoSummaryUtil.LoadSessionInfo(sessionInfoPath);
                if (CurrentSessionInfo == null)
                {
                    Trace.WriteLine("[VSM][SetSession] CurrentSessionInfo is null! (sessionName" + sessionName + ")");
                    return ResultCode.ERROR_FAIL;
                }
            }
            

            // The wrapper gets the session folder and the stored time span, as in CreateSession.
            ResultCode result = VSLW.VSWSetResultPath(CurrentSessionDirInfo.FullName);
            if (result == ResultCode.SUCCESS_OK)
            {
                result = VSLW.VSWSetSummaryTime(CurrentSessionInfo.OriginTimeInfo.StartTime, CurrentSessionInfo.OriginTimeInfo.EndTime);
            }

            if (result == ResultCode.SUCCESS_OK)
            {
                if (!SaveCurrentSessionInfo())
                {
                    Trace.WriteLine("[VSM][SetSession] SaveCurrentSessionInfo is false! (sessionName" + sessionName + ")");
                    return ResultCode.ERROR_FAIL;
                }
            }

            return ResultCode.SUCCESS_OK;
        }

        /// <summary>
        /// 옵션 쉽 Filter 정보를 세션에 적용.
        /// </summary>
        /// <param name="filterInfo">필터 정보</param>
        /// <returns>필터 적용 성공 여부</returns>
        public ResultCode SetFilter(FilterInfo filterInfo)
        {
            FilterInfo resultData = new FilterInfo();

            // Refused during a summary or without a session. The caller's FilterInfo is stored in
            // the session, and the fixed-size copy goes to the wrapper. Nothing is written to XML
            // here; the change is saved at the next SaveCurrentSessionInfo, for example in
            // StartSummary.
            if (VSMState != VSM_State.VIDEO_SUMMARY && CurrentSessionInfo != null)
            {
                resultData = changeFilterInfo(filterInfo);
                CurrentSessionInfo.Filter = filterInfo;
                return VSLW.VSWSetFilter(resultData.Roi.ToArray(), resultData.Roi.Count, resultData.Exclusive.ToArray(), resultData.Exclusive.Count, resultData.Line.ToArray(), resultData.Line.Count);
            }

            return ResultCode.ERROR_FAIL;
        }

        /// <summary>
        /// 옵션 쉽 Density 정보를 세션에 적용.
        /// </summary>
        /// <param name="density">밀도 정보</param>
        /// <returns>밀도 적용 성공 여부</returns>
        public ResultCode SetDensity(int density)
        {
            // Follows the same rules as SetFilter. The density reaches the XML at the next save.
            if (VSMState != VSM_State.VIDEO_SUMMARY && CurrentSessionInfo != null)
            {
                CurrentSessionInfo.Density = density;
                return VSLW.VSWSetDensity(density);
            }

            return ResultCode.ERROR_FAIL;
        }

        /// <summary>
        /// 옵션 쉽 OSD 정보를 세션에 적용.
        /// </summary>
        /// <param name="isOn">OSD 사용 유무</param>
        /// <returns>OSD 적용 성공 여부</returns>
        public ResultCode SetOSD(bool isOn)
        {
            // Unlike the other setters, this one is allowed during a summary and saves the XML
            // immediately.
            if (CurrentSessionInfo != null)
            {
                CurrentSessionInfo.IsOSD = isOn;
                SaveCurrentSessionInfo();
                return VSLW.VSWSetOSD(isOn);
            }

            return ResultCode.ERROR_FAIL;
        }

        /// <summary>
        /// 옵션 쉽 Time Zone 정보를 세션에 적용.
        /// </summary>
        /// <param name="timeZoneInfo">Time Zone 정보</param>
        /// <returns>Time Zone 적용 성공 여부</returns>
        public ResultCode SetTimeZone(TimeZoneInfo timeZoneInfo)
        {
            // Follows the same rules as SetDensity; the time zone is stored in the session and
            // passed to the wrapper.
            if (VSMState != VSM_State.VIDEO_SUMMARY && CurrentSessionInfo != null)
            {
                CurrentSessionInfo.TimeZoneDiff = timeZoneInfo;
                return VSLW.VSWSetTimeZone(timeZoneInfo);
            }

            return ResultCode.ERROR_FAIL;
        }

        /// <summary>
        /// 프로그램 전체에서 최초 작업 시 호출될 OriginalFiles, VideoSummaryFiles가 있는 폴더 경로를 넘겨받아 작업을 진행하는 함수.
        /// </summary>
        /// <param name="dirPath">폴더 경로</param>
        /// <returns>변경 성공 여부</returns>
        public ResultCode SetWorkingDir(string dirPath)
        {
            // A backslash is inserted between dirPath and each root name, giving
            // dirPath\OriginalFiles\ and dirPath\VideoSummaryFiles\. The fields are assigned in
            // order, so an early failure leaves the later fields holding their earlier values.
            string originDirPath = string.Format("{0}\\OriginalFiles\\", dirPath);
            string saveDirPath = string.Format("{0}\\VideoSummaryFiles\\", dirPath);

            WorkingDirInfo = VideoSummaryUtil.CheckDirPath(dirPath);
            if (WorkingDirInfo == null)
            {
                Trace.WriteLine("[VSM][SetWorkingDir] WorkingDirInfo is null! (dirPath=" + dirPath + ")");
                return ResultCode.ERROR_FAIL;
            }
            OriginalDirInfo = VideoSummaryUtil.CheckDirPath(originDirPath);
            if (OriginalDirInfo == null)
            {
                Trace.WriteLine("[VSM][SetWorkingDir] OriginalDirInfo is null! (dirPath=" + dirPath + ")");
                return ResultCode.ERROR_FAIL;
            }
            VideoSummaryDirInfo = VideoSummaryUtil.CheckDirPath(saveDirPath);
            if (VideoSummaryDirInfo == null)
            {
                Trace.WriteLine("[VSM][SetWorkingDir] VideoSummaryDirInfo is null! (dirPath=" + dirPath + ")");
                return ResultCode.ERROR_FAIL;
            }

            return ResultCode.SUCCESS_OK;
        }

        /// <summary>
        /// 워킹 세트 사이즈 및 가상 메모리 사용에 대한 최대치를 설정.
        /// </summary>
        /// <param name="anMaxWorkingSetMem"></param>
        /// <param name="anMaxVirtualMem"></param>
        /// <returns></returns>
        public ResultCode SetLimitMemory(int anMaxWorkingSetMem, int anMaxVirtualMem)
        {
            // Forwarded to the wrapper unchanged.
            return VSLW.VSWSetLimitMemory(anMaxWorkingSetMem, anMaxVirtualMem);
        }

        /// <summary>
        /// 서머리 시작하기 전 세션에 지정된 옵션 쉽 정보들을 클래스 형태로 변경해주는 등 과거 파일 삭제 하는 등 서머리 준비를 하는 함수.
        /// </summary>
        /// <returns>준비된 재생 구간 정보들.</returns>
        public List<TimeSection> StartSummary()
        {
            // First step of a summary. It returns the meta sections the caller must still supply,
            // computed from the original camera folder's cache for the session's span and overlap
            // id. If the session folder already holds a .data result from an earlier run, its
            // top-level files are copied to "<session>_backup" and then deleted, except
            // SessionInfo.xml. CompleteSummaryCallback later removes that backup, and
            // CancelSummary restores it.
            List<TimeSection> requireMetaList = VSMCacheManager.GetTimeSectionList(OriginalCamDirInfo, CurrentSessionInfo.OriginTimeInfo, CurrentSessionInfo.OverlapTrackId, TimeSec.Meta, VSMCacheManager.GetMetaFileTimeSecInfo);

            // The state is set before the session folder is touched, so the option setters and
            // DeleteAll are refused from here on. Without a session the line above throws first.
            VSMState = VSM_State.VIDEO_SUMMARY;
            
            if (CurrentSessionInfo != null)
            {
                string currSessionDirName = CurrentSessionInfo.SessionName;
                string currSessionDirPath = string.Format("{0}{1}\\", SessionCamDirInfo.FullName, currSessionDirName);
                string backupSessionDirName = string.Format("{0}_backup", currSessionDirName);
                string backupSessionDirPath = string.Format("{0}{1}\\", SessionCamDirInfo.FullName, backupSessionDirName);
                DirectoryInfo currSessionDirInfo = new DirectoryInfo(currSessionDirPath);
                try
                {
                    // 현재 세션의 폴더가 있으며, 이전에 서머리한 .data 파일이 있는 경우.
                    if (Directory.Exists(currSessionDirPath))
                    {
                        string dataFileFullName = GetSessionExportFile("data", currSessionDirPath);
                        // No .data file means there is no earlier result to keep, so no backup is
                        // made.
                        if (!string.IsNullOrEmpty(dataFileFullName))
                        {
                            // 폴더 복사!
                            if (CopyFolder(currSessionDirPath, backupSessionDirPath))
                            {
                                // 폴더안에 파일들 지우기!
                                foreach (FileInfo file in currSessionDirInfo.GetFiles("*"))
                                {
                                    // "SessionInfo.xml"을 지우지 않기 위해 예외 처리
                                    if (!file.Name.Equals("SessionInfo.xml"))
                                    {
                                        file.Attributes = FileAttributes.Normal;
                                        // A failed deletion is reported through the error event
                                        // but does not stop the summary.
                                        if (!DeleteFile(file.FullName))
                                        {
                                            Trace.WriteLine("[VSM][StartSummary] failed delete file (FilePath=" + file.FullName + ")");
                                            this.CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FILE_DELETE_FAIL, file.FullName);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // 복사 실패 시 백업 폴더 삭제
                                if (Directory.Exists(backupSessionDirPath))
                                {
                                    // A partial backup is removed so CancelSummary will not
                                    // restore an incomplete copy.
                                    if (!DeleteDirectory(backupSessionDirPath))
                                    {
                                        Trace.WriteLine("[VSM][StartSummary] failed delete dir (DirPath=" + backupSessionDirPath + ")");
                                        this.CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FILE_DELETE_FAIL, backupSessionDirPath);
                                    }
                                }
                            }
                        }
                    }
                }catch(Exception e)
                {
                    // Errors here are reported through the event. The state stays VIDEO_SUMMARY
                    // and the list is still returned.
                    Trace.WriteLine("[VSM][StartSummary] " + e.ToString());
                    CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "[VSM][StartSummary] " + e.ToString());
                }
            }

            // Saves the session even when the backup step failed.
            SaveCurrentSessionInfo();

            return requireMetaList;
        }

        /// <summary>
        /// 서머리 작업 중 취소 처리를 정리하는 함수.
        /// </summary>
        /// <returns>취소 처리 성공 여부</returns>
        public ResultCode CancelSummary()
        {
            Trace.WriteLine("[VSM][CancelSummary] Start!");
            ResultCode resultCode = ResultCode.SUCCESS_OK;
            try
            {
                // Cancelling is allowed only during a summary with an open session.
                if(CurrentSessionInfo == null || this.VSMState != VSM_State.VIDEO_SUMMARY)
                {
                    return ResultCode.ERROR_FAIL;
                }
                // Raised before the wrapper is told, so a meta-complete callback already in flight
                // abandons its remaining steps. It is cleared again on every path out of this
                // method.
                m_bCancelSummary = true;
                // Leaving VIDEO_SUMMARY here unlocks the setters and DeleteAll even if a later
                // step fails.
                VSMState = VSM_State.IDLE;
                StopVideoFrame();
                PlayState = Play_State.IDLE;

                string currSessionDirName = CurrentSessionInfo.SessionName;
                string currSessionDirPath = string.Format("{0}{1}\\", SessionCamDirInfo.FullName, currSessionDirName);
                string backupSessionDirName = string.Format("{0}_backup", currSessionDirName);
                string backupSessionDirPath = string.Format("{0}{1}\\", SessionCamDirInfo.FullName, backupSessionDirName);
                DirectoryInfo currSessionDirInfo = VideoSummaryUtil.CheckDirPath(currSessionDirPath);
                resultCode = VSLW.VSWCancelSummary();
                
                // The original files to delete are listed before the session folder is removed.
                List<string> deleteOriginPathList = VSMCacheManager.GetDeleteOriginPathList(currSessionDirInfo.FullName, this.VideoSummaryDirInfo.FullName, this.OriginalDirInfo);
                if (resultCode == ResultCode.SUCCESS_OK)
                {
                    // Restores the previous state: the half-built session folder is deleted, then
                    // the backup is copied back and removed. With no backup, the folder simply
                    // stays deleted.
                    if (Directory.Exists(currSessionDirPath))
                    {
                        // 새롭게 만든 폴더 지우기!
                        if (!DeleteFolder(currSessionDirPath))
                        {
                            Trace.WriteLine("[VSM][CancelSummary] failed delete dir (DirPath=" + currSessionDirPath + ")");
                            this.CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FILE_DELETE_FAIL, currSessionDirPath);
                            m_bCancelSummary = false;
                            return ResultCode.ERROR_FAIL;
                        }
                        if (Directory.Exists(backupSessionDirPath))
                        {
                            // 복사!
                            if (CopyFolder(backupSessionDirPath, currSessionDirPath))
                            {
                                if (!DeleteFolder(backupSessionDirPath))
                                {
                                    Trace.WriteLine("[VSM][CancelSummary] failed delete dir (DirPath=" + backupSessionDirPath + ")");
                                    this.CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FILE_DELETE_FAIL, backupSessionDirPath);
                                }
                            }
                            else
                            {
                                Trace.WriteLine("[VSM][CancelSummary] failed copy dir (SrcDirPath=" + backupSessionDirPath + ", DstDirPath=" + currSessionDirPath + ")");
                                m_bCancelSummary = false;
                                return ResultCode.ERROR_FAIL;
                            }
                        }

                        // Deletes the original files listed for this session path. Failures are
                        // reported only, and the cancel still succeeds.
                        foreach (string deleteFile in deleteOriginPathList)
                        {
                            if (!DeleteFile(deleteFile))
                            {
                                Trace.WriteLine("[VSM][CancelSummary] failed delete file (FilePath=" + deleteFile + ")");
                                this.CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FILE_DELETE_FAIL, deleteFile);
                            }
                        }
                    }
                    else
                    {
                        m_bCancelSummary = false;
                        Trace.WriteLine("[VSM][CancelSummary] currSessionDirPath is not empty (DirPath=" + currSessionDirPath + ")");
                        resultCode = ResultCode.ERROR_FAIL;
                    }
                }

                m_bCancelSummary = false;
            }
            catch(Exception e)
            {
                // On an exception the flag is cleared and the last result code set is returned.
                m_bCancelSummary = false;
                Trace.WriteLine("[VSM][CancelSummary] Exception(Msg=" + e.Message + ")");
            }
            Trace.WriteLine("[VSM][CancelSummary] End!");
            return resultCode;
        }

        /// <summary>
        /// 메타 데이터를 이용하여 서머리 정보 등록
        /// </summary>
        /// <param name="metaFileList">서머리에 필요한 메타 파일리스트</param>
        /// <returns></returns>
        public ResultCode SetMetaDataInfo(List<string> metaFileList)
        {
            // Second step of a summary. It moves the caller's meta files into the original Meta
            // folder, registers the session's meta files with the wrapper, completes the meta
            // data, and starts the summary. A missing input file stops the method at once, leaving
            // the files before it already moved.
            ResultCode resultCode = ResultCode.SUCCESS_OK;

            foreach (string tempFilePath in metaFileList)
            {
                if (File.Exists(tempFilePath))
                {
                    try
                    {
                        string onlyFileName = tempFilePath.Split('\\').LastOrDefault();
                        // An existing file of the same name is deleted and replaced, so the newly
                        // supplied copy is the one kept.
                        if (!File.Exists(OriginalMetaDirInfo.FullName + onlyFileName))
                        {
                            File.Move(tempFilePath, OriginalMetaDirInfo.FullName + onlyFileName);
                        }
                        else
                        {
                            if (!DeleteFile(OriginalMetaDirInfo.FullName + onlyFileName))
                            {
                                Trace.WriteLine("[VSM][SetMetaDataInfo] Failed file delete! (FilePath=" + OriginalMetaDirInfo.FullName + onlyFileName + ")");
                                return ResultCode.ERROR_FILE_DELETE_FAIL;
                            }
                            File.Move(tempFilePath, OriginalMetaDirInfo.FullName + onlyFileName);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("[VSM][SetMetaDataInfo][File Move] " + e.ToString());
                        CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "[VSM][SetMetaDataInfo][File Move] " + e.ToString());
                        return ResultCode.ERROR_FAIL;
                    }
                }
                else
                {
                    return ResultCode.ERROR_FILE_NOT_FOUND_IN_PATH;
                }
            }

            try
            {
                // Registration uses every cached meta file matching the session span, not only the
                // files just moved.
                List<string> requireMetaFilePathList = VSMCacheManager.GetFilePathList(OriginalMetaDirInfo, CurrentSessionInfo.OriginTimeInfo, CurrentSessionInfo.OverlapTrackId, TimeSec.Meta, VSMCacheManager.GetMetaFileTimeSecInfo);

                bool bIsFoundMetaFile = false;
                // If no file registers, the last failure code is returned; with no files at all it
                // is ERROR_NEED_META_FILE. One success is enough to go on: with three files of
                // which two fail, the summary still starts.
                ResultCode addMetafileResult = ResultCode.ERROR_NEED_META_FILE;
                foreach (string requireMetaPath in requireMetaFilePathList)
                {
                    // A null session means CloseSession ran meanwhile. This is reported as
                    // WARNING_CANCELLED_OPERATION rather than as an error.
                    if (CurrentSessionInfo == null)
                    {
                        return ResultCode.WARNING_CANCELLED_OPERATION;
                    }
                    resultCode = VSLW.VSWAddMetaFile(requireMetaPath);
                    if (resultCode == ResultCode.SUCCESS_OK)
                    {
                        bIsFoundMetaFile = true;
                    }
                    else
                    {
                        addMetafileResult = resultCode;
                        Trace.WriteLine("[VSM][SetMetaDataInfo] Failed AddMetaFile! (FilePath=" + requireMetaPath + ", ResultCode=" + resultCode + ")");
                    }
                }

                if (!bIsFoundMetaFile)
                {
                    return addMetafileResult;
                }

                if (CurrentSessionInfo == null)
                {
                    return ResultCode.WARNING_CANCELLED_OPERATION;
                }
                // The summary starts only if completing the meta data succeeded.
                resultCode = VSLW.VSWCompleteMetaData();
                if (CurrentSessionInfo == null)
                {
                    return ResultCode.WARNING_CANCELLED_OPERATION;
                }
                if (resultCode == ResultCode.SUCCESS_OK)
                {
                    resultCode = VSLW.VSWStartSummary();
                }
                else
                {
                    if (CurrentSessionInfo == null)
                    {
                        return ResultCode.WARNING_CANCELLED_OPERATION;
                    }
                    return resultCode;
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine("[VSM][SetMetaDataInfo][Parsing Meta] " + e.ToString());
                CallbackErrorfromVSL?.Invoke(ResultCode.ERROR_FAIL, "[VSM][SetMetaDataInfo][Parsing Meta] " + e.ToString());
                return ResultCode.ERROR_FAIL;
            }

            if (CurrentSessionInfo == null)
            {
                return ResultCode.WARNING_CANCELLED_OPERATION;
            }
            else
            {
                Trace.WriteLine("[VSM][SetMetaDataInfo][Complete!] result=" + resultCode);
                return resultCode;
            }
        }

        /// <summary>
        /// 비디오 데이터를 이용하여 서머리 정보 등록
        /// </summary>
        /// <param name="videoFilePath"></param>
        /// <returns></returns>
        public ResultCode SetVideoDataInfo(string videoFilePath)
        {
            m_nSecIndex++;
            ResultCode resultCode = ResultCode.SUCCESS_OK;
            
            // Moves one fetched video file into the original Video folder, replacing any file of
            // the same name, then adds it to the wrapper. Every failure maps to
            // ERROR_FILE_NOT_FOUND_IN_PATH, and the result of the wrapper's add is not checked.
            if (File.Exists(videoFilePath))
            {
                try
                {
                    string onlyFileName = videoFilePath.Split('\\').LastOrDefault();
                    if (!File.Exists(OriginalVideoDirInfo.FullName + onlyFileName))
                    {
                        try
                        {
                            File.Move(videoFilePath, OriginalVideoDirInfo.FullName + onlyFileName);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("[VSM][SetVideoDataInfo][FileMove] FilePath = " + videoFilePath + ", Msg=" + e.ToString());
                            return ResultCode.ERROR_FILE_NOT_FOUND_IN_PATH;
                        }
                    }
                    else
                    {
                        try
                        {
                            File.Delete(OriginalVideoDirInfo.FullName + onlyFileName);
                            // Pauses one second between deleting the old file and moving in the
                            // replacement.
                            System.Threading.Thread.Sleep(1000);
                            File.Move(videoFilePath, OriginalVideoDirInfo.FullName + onlyFileName);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("[VSM][SetVideoDataInfo][FileDel+FileMove] FilePath = " + videoFilePath + ", Msg=" + e.ToString());
                            return ResultCode.ERROR_FILE_NOT_FOUND_IN_PATH;
                        }
                    }

                    VSLW.VSWAddVideoFile(OriginalVideoDirInfo.FullName + onlyFileName);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("[VSM][SetVideoDataInfo] FilePath = " + videoFilePath + " Msg=" + e.ToString());
                    return ResultCode.ERROR_FILE_NOT_FOUND_IN_PATH;
                }
            }
            else
            {
                Trace.WriteLine("[VSM][SetVideoDataInfo][FileMove] File Not Found! FilePath = " + videoFilePath);
                resultCode = ResultCode.ERROR_FILE_NOT_FOUND_IN_PATH;
            }

            return resultCode;
        }

        /// <summary>
        /// List<TimeSection>의 index 번째 호출하는 다음 함수.
        /// </summary>
        /// <param name="index">List<TimeSection>의 index</param>
        /// <returns>success or fail</returns>
        public ResultCode OnChunkFinish(int index)
        {
            // Marks RequireVideoList[index] as ready in the wrapper once its video has been
            // supplied. The index follows the list announced through CallbackSummaryMetaData. An
            // empty list or an out-of-range index returns ERROR_FAIL.
            if (RequireVideoList == null || RequireVideoList.Count <= 0)
            {
                return ResultCode.ERROR_FAIL;
            }
            if (index < 0 || index >= RequireVideoList.Count)
            {
                return ResultCode.ERROR_FAIL;
            }

            return VSLW.VSWSetChunkFinish(RequireVideoList[index].StartTime, RequireVideoList[index].EndTime);
        }

        /// <summary>
        /// 준비한 정보를 서머리 준비 완료 처리를 하는 함수.
        /// </summary>
        /// <returns></returns>
        public ResultCode CompleteVideoData()
        {
            // Tells the wrapper that all video data has been supplied.
            return VSLW.VSWCompleteVideoData();
        }

        /// <summary>
        /// 원하는 지점으로 재생 지점 포인트를 이동시키는 함수.
        /// </summary>
        /// <param name="frameTime"></param>
        /// <returns></returns>
        public ResultCode GetSummaryFrame(int frameTime)
        {
            // Single-frame request, such as for seeking. The frame arrives through
            // VideoFrameCallback and the frame event, not as the return value. Clearing the flag
            // lets a running worker keep waiting for frames.
            IsBlockFrameCallback = false;
            ResultCode result = VSLW.VSWGetSummaryFrame(frameTime);
            return result;
        }
    }
}
