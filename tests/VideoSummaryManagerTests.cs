/*
 * Runs a VideoSummaryManager through whole host sessions and checks return codes, callbacks and
 * files on disk. A host call sequence goes CreateSession, then options such as SetDensity, then
 * StartSummary and SetMetaDataInfo, then SetVideoDataInfo and OnChunkFinish for each video part,
 * and CompleteVideoData. Playback, event lookup, export and deletion run on a finished session.
 * Callbacks arrive on threads other than the test's, so results come back through
 * TaskCompletionSource, polling, or lists read under a lock. All spans count in seconds from the
 * fixed Start, and the camera is 1 with id 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using VSW;
using Xunit;

namespace VSM.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each fact, so every test gets its own working folder and
    /// manager from the base constructor and loses both in Dispose.
    /// </summary>
    public class VideoSummaryManagerTests : HostTestBase
    {
        [Fact]
        public void DisposedManagerHearsNothingAndANewOneWorks()
        {
            // Incremented through Interlocked because progress callbacks run on another thread.
            int heardByDisposed = 0;
            Manager.CallbackProgressMeta += progress => Interlocked.Increment(ref heardByDisposed);
            Manager.Dispose();
            // The field is replaced so that later helper calls, and the base Dispose, use the new
            // instance rather than the disposed one.
            Manager = NewManager();

            string name = CreateSession(0, 30);
            // 30000 is the summary length for the 30-second span at the density a new session
            // starts with; at density 10 the same span gives 3000 in later tests.
            Assert.Equal(30000, HandOverMeta(name).Item2);
            Assert.Equal(0, heardByDisposed);
        }

        [Fact]
        public void WorkingDirHoldsBothFoldersAndListsOnlySessionsWithAResult()
        {
            Assert.True(Directory.Exists(Path.Combine(WorkDir, "OriginalFiles")));
            Assert.True(Directory.Exists(Path.Combine(WorkDir, "VideoSummaryFiles")));
            string name = CreateSession(0, 30);
            // A session is listed only once its folder holds Summary.data, and a new session has
            // none.
            Assert.Empty(Manager.GetSessions(WorkDir));

            File.WriteAllText(Path.Combine(SessionDir(name), "Summary.data"), "");
            // A "_backup" folder holding its own Summary.data is still left out of the list, so
            // exactly one name is expected.
            Directory.CreateDirectory(SessionDir(name + "_backup"));
            File.WriteAllText(Path.Combine(SessionDir(name + "_backup"), "Summary.data"), "");
            Assert.Equal(new[] { name }, Manager.GetSessions(WorkDir));
        }

        [Fact]
        public void CreateSessionMakesItsFoldersAndOrdersSessionsOfOneSpan()
        {
            string first = CreateSession(0, 30);
            // The name is built from the camera, the span's start and end in the form
            // GetStringOfDateTime gives, the id as four digits, and a running index.
            Assert.Equal("CAM1_20261213100000_20261213100030_0000_0", first);
            Assert.True(Directory.Exists(Path.Combine(WorkDir, "OriginalFiles", "CAM1", "0000", "Meta")));
            Assert.True(Directory.Exists(Path.Combine(WorkDir, "OriginalFiles", "CAM1", "0000", "Video")));
            Assert.True(File.Exists(Path.Combine(SessionDir(first), "SessionInfo.xml")));

            string second;
            // The overload that takes the camera as a string gives the same name with index 1,
            // because a session of this camera and span already exists.
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.CreateSession(Span(0, 30), "1", 0, out second));
            Assert.Equal("CAM1_20261213100000_20261213100030_0000_1", second);
        }

        [Fact]
        public void CreateSessionRefusesANullSpanAndNegativeNumbers()
        {
            string name;
            // Every refused call sets the out name to "" rather than leaving it unset.
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.CreateSession(null, 1, 0, out name));
            Assert.Equal("", name);
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.CreateSession(Span(0, 30), -1, 0, out name));
            Assert.Equal("", name);
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.CreateSession(Span(0, 30), 1, -1, out name));
            Assert.Equal("", name);
        }

        [Fact]
        public void SessionOptionsAreSavedWithTheSession()
        {
            string name = CreateSession(0, 30);
            FilterInfo filter = new FilterInfo();
            // A three-point motion polygon, used to check that each point's x and y are saved and
            // read back in order.
            filter.Roi.Add(new VSWMDPolygon { appearanceType = VSShownType.VS_Motion, numPoints = 3, points = new[] { new VSWMDPoint(1, 2), new VSWMDPoint(50, 2), new VSWMDPoint(1, 60) } });
            // A custom zone with a nine-hour offset, so the saved Id and offset can be told apart
            // from the local zone.
            TimeZoneInfo timeZone = TimeZoneInfo.CreateCustomTimeZone("Test+9", TimeSpan.FromHours(9), "Test+9", "Test+9");
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetFilter(filter));
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetDensity(10));
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetTimeZone(timeZone));
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetOSD(true));
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetLimitMemory(512, 1024));

            // Reopening and then closing the session makes GetSessionInfo read what was written to
            // disk.
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetSession(name));
            Manager.CloseSession();
            SessionInfo info = Manager.GetSessionInfo(name);
            Assert.Equal(10, info.Density);
            Assert.True(info.IsOSD);
            Assert.Equal(TimeSpan.FromHours(9), info.TimeZoneDiff.BaseUtcOffset);
            Assert.Equal("Test+9", info.TimeZoneDiff.Id);
            VSWMDPolygon roi = Assert.Single(info.Filter.Roi);
            Assert.Equal(VSShownType.VS_Motion, roi.appearanceType);
            Assert.Equal(new float[] { 1, 50, 1 }, roi.points.Select(point => point.x));
            Assert.Equal(new float[] { 2, 2, 60 }, roi.points.Select(point => point.y));
        }

        [Fact]
        public void OptionsNeedASessionAndWaitForARunningSummary()
        {
            // With no session open, every option setter is refused.
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.SetFilter(new FilterInfo()));
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.SetDensity(10));
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.SetOSD(true));
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.SetTimeZone(TimeZoneInfo.Utc));

            CreateSession(0, 30);
            // Once a summary has started, filter, density and time zone are locked, while OSD can
            // still be switched.
            Manager.StartSummary();
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.SetFilter(new FilterInfo()));
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.SetDensity(10));
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.SetTimeZone(TimeZoneInfo.Utc));
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetOSD(true));
        }

        [Fact]
        public void ReopenedSessionReadsBackAndPlaysAgain()
        {
            string name = Summarize(0, 30, 10);
            Manager.CloseSession();

            // A name with no matching session folder is refused.
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.SetSession("CAM1_x"));
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetSession(name));
            Assert.Equal(3000, Manager.GetSessionInfo(name).SummaryLength);
            // GetSessionPath ends in a separator, so the name is appended to it directly.
            Assert.True(Directory.Exists(Manager.GetSessionPath(name) + name));
            Assert.True(File.Exists(Manager.GetSessionExportFile("data", Manager.CurrentSessionFullPath())));

            TaskCompletionSource<string> frame = new TaskCompletionSource<string>();
            Manager.CallbackFrame += (result, time, buffer, width, height, xml) => frame.TrySetResult(result + " " + time + " " + xml);
            // 3000 is the last time of the density-10 summary; its frame XML carries 10:00:30, the
            // end of the original span.
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.GetSummaryFrame(3000));
            string answer = Wait(frame);
            Assert.StartsWith("SUCCESS_OK 3000 ", answer);
            Assert.Contains("2026-12-13T10:00:30", answer);
        }

        [Fact]
        public void AnUnreadableSessionInfoIsNullAndTheSessionStillSaves()
        {
            string name = CreateSession(0, 30);
            // Cut-off XML makes GetSessionInfo return null instead of throwing.
            File.WriteAllText(Path.Combine(SessionDir(name), "SessionInfo.xml"), "<SessionInfo>");
            Assert.Null(Manager.GetSessionInfo(name));

            // SetOSD works on the open session and saves the file again, so the next read
            // succeeds.
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetOSD(true));
            Assert.True(Manager.GetSessionInfo(name).IsOSD);
        }

        [Fact]
        public void StartSummaryAsksOnlyForMetaThatIsNotCached()
        {
            CreateSession(0, 30);
            // With meta for seconds 0 to 10 cached, only 11 to 30 is asked for; the missing part
            // starts one second after the cached end.
            File.WriteAllText(CachePath("Meta", Span(0, 10)), "");
            TimeSection required = Assert.Single(Manager.StartSummary());
            Assert.Equal(Start.AddSeconds(11), required.StartTime);
            Assert.Equal(Start.AddSeconds(30), required.EndTime);

            // CreateSession also makes the new session current, and a span wholly inside the cache
            // needs no meta.
            CreateSession(0, 10);
            Assert.Empty(Manager.StartSummary());
        }

        [Fact]
        public void MetaHandOverAsksOnlyForVideoThatIsNotCached()
        {
            string name = CreateSession(0, 30);
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetDensity(10));
            // Cached video for 0 to 10 leaves video for 11 to 30 as the only part the meta
            // callback asks for.
            File.WriteAllText(CachePath("Video", Span(0, 10)), "");
            float lastProgress = 0;
            bool metaComplete = false;
            Manager.CallbackProgressMeta += progress => lastProgress = progress;
            Manager.CallbackCompleteMeta += () => metaComplete = true;

            Tuple<List<TimeSection>, int> summaryMeta = HandOverMeta(name);
            // Meta progress ends at 100, on a percent scale, while export progress below ends at
            // 1.0.
            Assert.Equal(100.0f, lastProgress);
            Assert.True(metaComplete);
            TimeSection video = Assert.Single(summaryMeta.Item1);
            Assert.Equal(Start.AddSeconds(11), video.StartTime);
            Assert.Equal(Start.AddSeconds(30), video.EndTime);
            Assert.Equal(3000, summaryMeta.Item2);
            // The handed-over file is kept in the cache under the whole span it covers.
            Assert.True(File.Exists(CachePath("Meta", Span(0, 30))));
            SessionInfo info = null;
            // Polled because SessionInfo.xml can be read while it is still being written, which
            // gives null.
            WaitUntil(() => (info = Manager.GetSessionInfo(name)) != null);
            TimeSection chunk = Assert.Single(info.ChunkTimeInfoList);
            Assert.Equal(Start, chunk.StartTime);
            Assert.Equal(Start.AddSeconds(30), chunk.EndTime);

            // An input path to a file that does not exist gets its own result code.
            Assert.Equal(ResultCode.ERROR_FILE_NOT_FOUND_IN_PATH, Manager.SetMetaDataInfo(new List<string> { Path.Combine(WorkDir, "in") + "\\missing.meta" }));
        }

        [Fact]
        public void FinishedSummaryLeavesItsDataAndNoBackup()
        {
            string name = CreateSession(0, 30);
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetDensity(10));
            List<int> progress = new List<int>();
            // The list is locked because progress callbacks come from another thread.
            Manager.CallbackProgressSummary += produced => { lock (progress) progress.Add(produced); };
            List<TimeSection> videoSpans = HandOverMeta(name).Item1;
            // Chunk indexes run from 0 to Count - 1, so Count itself is refused.
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.OnChunkFinish(videoSpans.Count));
            HandOverVideoAndComplete(videoSpans);
            // Progress counts produced summary time: it ends at the summary length, 3000, and
            // never goes down.
            Assert.Equal(3000, progress.Last());
            Assert.Equal(progress.OrderBy(produced => produced), progress);
            Assert.Single(Directory.GetFiles(SessionDir(name), "*.data"));
            Assert.Equal(new[] { name }, Manager.GetSessions(WorkDir));

            // a second run of the same session: all is cached, and the backup of the first result goes
            HandOverMeta(name);
            Assert.True(Directory.Exists(SessionDir(name + "_backup")));
            // Everything is cached this time, so no video is handed over before CompleteVideoData.
            HandOverVideoAndComplete(new List<TimeSection>());
            Assert.Single(Directory.GetFiles(SessionDir(name), "*.data"));
            // The backup is removed after the completion callback, so this waits for it.
            WaitUntil(() => !Directory.Exists(SessionDir(name + "_backup")));
        }

        [Fact]
        public void CancelSummaryRemovesANewSessionAndRestoresAnEarlierResult()
        {
            // With no summary running there is nothing to cancel.
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.CancelSummary());

            string fresh = CreateSession(40, 50);
            HandOverMeta(fresh);
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.CancelSummary());
            // A session that never finished is removed whole, along with the meta it cached for
            // its span.
            Assert.False(Directory.Exists(SessionDir(fresh)));
            Assert.False(File.Exists(CachePath("Meta", Span(40, 50))));

            string name = Summarize(0, 30, 10);
            // Starting again moves the earlier Summary.data out of the session folder.
            Manager.StartSummary();
            Assert.Empty(Directory.GetFiles(SessionDir(name), "*.data"));
            // Cancelling brings that result back, removes the backup folder and keeps the cached
            // meta.
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.CancelSummary());
            Assert.Single(Directory.GetFiles(SessionDir(name), "*.data"));
            Assert.False(Directory.Exists(SessionDir(name + "_backup")));
            Assert.True(File.Exists(CachePath("Meta", Span(0, 30))));
        }

        [Fact]
        public void PlaybackDeliversEveryFrameInOrderAndStopsAtTheEnd()
        {
            Summarize(0, 30, 10);
            List<Tuple<ResultCode, int>> frames = RecordFrames();
            // At speed 1.0 frames come every 100, so the 3000-long summary gives 31 frames from 0
            // to 3000 and then an end notice at 3100.
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.PlaybackVideoFrame(0, 1.0f));

            WaitUntil(() => Received(frames, ResultCode.ERROR_NOTIFY_END_FRAME));
            // The pause lets any frame that wrongly follows the end notice arrive before the count
            // is checked.
            Thread.Sleep(500);
            Assert.Equal(Enumerable.Range(0, 31).Select(i => Tuple.Create(ResultCode.SUCCESS_OK, i * 100)), frames.Take(31));
            Assert.Equal(Tuple.Create(ResultCode.ERROR_NOTIFY_END_FRAME, 3100), Assert.Single(frames.Skip(31)));
        }

        [Fact]
        public void PlaybackAheadOfTheSummaryBuffersThenGoesOn()
        {
            string name = CreateSession(0, 30);
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetDensity(10));
            List<TimeSection> videoSpans = HandOverMeta(name).Item1;
            List<Tuple<ResultCode, int>> frames = RecordFrames();
            // Playback starts before any video is handed over, so the engine reports that it is
            // waiting for buffering.
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.PlaybackVideoFrame(0, 1.0f));
            WaitUntil(() => Received(frames, ResultCode.WARNING_WAIT_BUFFERING));

            HandOverVideoAndComplete(videoSpans);
            WaitUntil(() => Received(frames, ResultCode.ERROR_NOTIFY_END_FRAME));
            lock (frames)
            {
                // Buffering notices are filtered out; the frames that did succeed still cover 0 to
                // 3000 once each and in order.
                Assert.Equal(Enumerable.Range(0, 31).Select(i => i * 100), frames.Where(frame => frame.Item1 == ResultCode.SUCCESS_OK).Select(frame => frame.Item2));
            }

            // The summary completes while the host still handles the frame that asked for buffering.
            name = CreateSession(40, 70);
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetDensity(10));
            videoSpans = HandOverMeta(name).Item1;
            frames = RecordFrames();
            // Keeps the callback thread inside the buffering frame until the summary has
            // completed, so completion happens during that callback.
            ManualResetEventSlim completed = new ManualResetEventSlim();
            // Registered after RecordFrames, so the buffering frame is recorded before this
            // handler blocks.
            Manager.CallbackFrame += (result, time, buffer, width, height, xml) => { if (result == ResultCode.WARNING_WAIT_BUFFERING) completed.Wait(TIMEOUT_MS); };
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.PlaybackVideoFrame(0, 1.0f));
            WaitUntil(() => Received(frames, ResultCode.WARNING_WAIT_BUFFERING));
            HandOverVideoAndComplete(videoSpans);
            completed.Set();
            // Playback must still reach the end after being held up this way.
            WaitUntil(() => Received(frames, ResultCode.ERROR_NOTIFY_END_FRAME));
        }

        [Fact]
        public void EventInfoGivesTheOriginalTimeAtAPointOfAFrame()
        {
            Summarize(0, 30, 10);
            // Summary time 1500 sits halfway through the 3000-long summary and maps to second 15
            // of the 30-second original span.
            EventInfo eventInfo = Manager.GetEventInfo(new Point(10, 10), 1500);
            Assert.Equal(Start.AddSeconds(15), eventInfo.EventOccurrenceTime);
            Assert.Equal(Start, eventInfo.EventStartTime);
            Assert.Equal(Start.AddSeconds(30), eventInfo.EventEndTime);
            // 3100 lies past the last frame, so there is no event.
            Assert.Null(Manager.GetEventInfo(new Point(10, 10), 3100));
        }

        [Fact]
        public void ExportWritesTheSecAndTheViewerAndCanBeCancelled()
        {
            Summarize(0, 30, 10);
            string viewer = InputFile("viewer.bin");
            string dest = Path.Combine(WorkDir, "in") + "\\summary.sec";
            TaskCompletionSource<bool> complete = new TaskCompletionSource<bool>();
            float lastProgress = 0;
            Manager.CallbackProgressExport += progress => lastProgress = progress;
            Manager.CallbackCompleteExport += () => complete.TrySetResult(true);

            // A destination without the .sec extension is refused at once.
            Assert.Equal(ResultCode.ERROR_EXPORT_SEC_FAIL, Manager.ExportResultVideo(Path.Combine(WorkDir, "in") + "\\summary", viewer));
            // A viewer file that does not exist is refused at once.
            Assert.Equal(ResultCode.ERROR_FILE_NOT_FOUND_IN_PATH, Manager.ExportResultVideo(dest, Path.Combine(WorkDir, "in") + "\\missing.bin"));

            Assert.Equal(ResultCode.SUCCESS_OK, Manager.ExportResultVideo(dest, viewer));
            // Cancelled right after it starts: after the pause neither the completion callback nor
            // the .sec file may show up.
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.CancelSessionExport());
            Thread.Sleep(500);
            Assert.False(complete.Task.IsCompleted);
            Assert.False(File.Exists(Path.Combine(WorkDir, "in", "summary.sec")));

            Assert.Equal(ResultCode.SUCCESS_OK, Manager.ExportResultVideo(dest, viewer));
            Wait(complete);
            Assert.Equal(1.0f, lastProgress);
            Assert.True(File.Exists(Path.Combine(WorkDir, "in", "summary.sec")));
            // The viewer is copied next to the .sec under the same base name with .exe.
            Assert.True(File.Exists(Path.Combine(WorkDir, "in", "summary.exe")));
            // Cancelling an export that has already finished gives a warning, not an error.
            Assert.Equal(ResultCode.WARNING_ALREADY_STOP, Manager.CancelSessionExport());

            TaskCompletionSource<ResultCode> error = new TaskCompletionSource<ResultCode>();
            Manager.CallbackError += (code, msg) => error.TrySetResult(code);
            // A destination folder that does not exist is only found out while exporting, so the
            // call succeeds and the failure comes through CallbackError.
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.ExportResultVideo(Path.Combine(WorkDir, "missing") + "\\summary.sec", viewer));
            Assert.Equal(ResultCode.ERROR_EXPORT_SEC_FAIL, Wait(error));
        }

        [Fact]
        public void DeleteSessionKeepsTheOriginalsThatAnotherSessionUses()
        {
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.DeleteSession(""));
            string first = CreateSession(0, 30);
            // Meta is handed over as two files, so each can be kept or removed on its own.
            HandOverMeta(first, Span(0, 15), Span(16, 30));
            // The span 20 to 40 overlaps the file for 16 to 30 but not the one for 0 to 15.
            string second = CreateSession(20, 40);
            // Deleting the second session, which CreateSession has just made current, is refused.
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.DeleteSession(second));

            TaskCompletionSource<string> deleted = new TaskCompletionSource<string>();
            bool progressed = false;
            Manager.CallbackProgressDeleteSession += progress => progressed = true;
            Manager.CallbackCompleteDeleteSession += sessionName => deleted.TrySetResult(sessionName);
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.DeleteSession(first));
            Assert.Equal(first, Wait(deleted));
            Assert.True(progressed);
            Assert.False(Directory.Exists(SessionDir(first)));
            // The 0 to 15 meta belongs only to the deleted session and goes; 16 to 30 stays for
            // the second.
            Assert.False(File.Exists(CachePath("Meta", Span(0, 15))));
            Assert.True(File.Exists(CachePath("Meta", Span(16, 30))));
        }

        [Fact]
        public void DeleteAllRemovesBothFoldersButNotWhileASummaryRuns()
        {
            // A folder that does not exist is refused.
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.DeleteAll(Path.Combine(WorkDir, "missing")));
            CreateSession(0, 30);
            Manager.StartSummary();
            // A running summary blocks DeleteAll until it is cancelled.
            Assert.Equal(ResultCode.ERROR_FAIL, Manager.DeleteAll(WorkDir));
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.CancelSummary());

            TaskCompletionSource<string> deleted = new TaskCompletionSource<string>();
            bool progressed = false;
            Manager.CallbackProgressDeleteAll += progress => progressed = true;
            Manager.CallbackCompleteDeleteAll += dirPath => deleted.TrySetResult(dirPath);
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.DeleteAll(WorkDir));
            // The completion callback gives back the folder that was passed in.
            Assert.Equal(WorkDir, Wait(deleted));
            Assert.True(progressed);
            Assert.False(Directory.Exists(Path.Combine(WorkDir, "OriginalFiles")));
            Assert.False(Directory.Exists(Path.Combine(WorkDir, "VideoSummaryFiles")));
        }

        /// <summary>
        /// The handler stays registered for the rest of the test; frames are added under a lock on
        /// the list, because they arrive on another thread.
        /// </summary>
        private List<Tuple<ResultCode, int>> RecordFrames()
        {
            List<Tuple<ResultCode, int>> frames = new List<Tuple<ResultCode, int>>();
            Manager.CallbackFrame += (result, time, buffer, width, height, xml) => { lock (frames) frames.Add(Tuple.Create(result, time)); };
            return frames;
        }

        /// <summary>
        /// Takes the same lock as the recording handler, so the list is never read while a frame is
        /// being added.
        /// </summary>
        private static bool Received(List<Tuple<ResultCode, int>> frames, ResultCode result)
        {
            lock (frames)
            {
                return frames.Any(frame => frame.Item1 == result);
            }
        }
    }
}
