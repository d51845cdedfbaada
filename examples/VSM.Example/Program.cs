/*
 * Drives a VideoSummaryManager through one full run: it creates a session, feeds it meta files and
 * then video files, plays the summary to its end, queries one event, exports, and lists the
 * sessions. Each asynchronous step is awaited on a TaskCompletionSource that a manager callback
 * completes. Main blocks on that task for at most TIMEOUT_MS and returns 1 if the callback does
 * not arrive in time, or 0 once every step has been seen. The files the manager asks for are
 * created on the spot under workDir\Incoming, with each file's time span written into its name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VSM;
using VSM.Util;

namespace VSM.Example
{
    /// <summary>
    /// Does a host's part: makes one summary of 30 seconds of camera 1, plays it, looks up an event,
    /// exports it and lists the sessions. The meta and video files that a real host fetches from its
    /// recorder are written here, named by the cache's convention.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Each of the four waits has its own limit, so a run that ends in failure can take up to
        /// about two minutes.
        /// </summary>
        private const int TIMEOUT_MS = 30000;

        public static int Main(string[] args)
        {
            // The first command-line argument, if one is given, replaces the default working
            // folder under the temp path.
            string workDir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "vsmexample");
            string incomingDir = Path.Combine(workDir, "Incoming");
            Directory.CreateDirectory(incomingDir);
            DateTime start = new DateTime(2026, 12, 13, 10, 0, 0);

            // The callbacks may arrive on other threads; these sources turn them into tasks that
            // Main can block on with a timeout.
            TaskCompletionSource<Tuple<List<TimeSection>, int>> summaryMeta = new TaskCompletionSource<Tuple<List<TimeSection>, int>>();
            TaskCompletionSource<bool> summaryComplete = new TaskCompletionSource<bool>();
            TaskCompletionSource<bool> playbackEnd = new TaskCompletionSource<bool>();
            TaskCompletionSource<bool> exportComplete = new TaskCompletionSource<bool>();
            // Only frames reported with SUCCESS_OK are counted here. The count is read only after
            // playbackEnd has completed.
            int frameCount = 0;

            // If Fail is returned from inside this block, the manager is still disposed on the way
            // out, but "Dispose: done" is not printed.
            using (VideoSummaryManager manager = new VideoSummaryManager())
            {
                manager.CallbackError += (code, msg) => Console.WriteLine("CallbackError: {0} {1}", code, msg);
                // TrySetResult ignores any call after the first, where SetResult would throw, so a
                // repeated callback is harmless. ToList takes the spans into a list of Main's own.
                manager.CallbackSummaryMetaData += (spans, length) => summaryMeta.TrySetResult(Tuple.Create(spans.ToList(), length));
                manager.CallbackCompleteSummary += () => summaryComplete.TrySetResult(true);
                // Result codes other than SUCCESS_OK and ERROR_NOTIFY_END_FRAME are ignored, so an
                // error frame neither counts toward frameCount nor ends the wait.
                manager.CallbackFrame += (result, frameTime, buffer, width, height, xml) =>
                {
                    if (result == ResultCode.SUCCESS_OK)
                    {
                        frameCount++;
                    }
                    else if (result == ResultCode.ERROR_NOTIFY_END_FRAME)
                    {
                        playbackEnd.TrySetResult(true);
                    }
                };
                manager.CallbackCompleteExport += () => exportComplete.TrySetResult(true);

                Console.WriteLine("SetWorkingDir({0}): {1}", workDir, manager.SetWorkingDir(workDir));
                string sessionName;
                ResultCode created = manager.CreateSession(new TimeSection(start, start.AddSeconds(30)), 1, 0, out sessionName);
                Console.WriteLine("CreateSession: {0} {1}", created, sessionName);
                Console.WriteLine("SetDensity(10): {0}", manager.SetDensity(10));

                // StartSummary returns the meta spans the host must supply. For each span, one
                // file is written and its path is collected; if the list is empty, an empty list
                // is passed on.
                List<TimeSection> metaSpans = manager.StartSummary();
                Console.WriteLine("StartSummary: meta to fetch {0}", Spans(metaSpans));
                List<string> metaFiles = metaSpans.Select(span => WriteIncoming(incomingDir, span, ".meta")).ToList();
                Console.WriteLine("SetMetaDataInfo({0} files): {1}", metaFiles.Count, manager.SetMetaDataInfo(metaFiles));
                // The video spans are known only once CallbackSummaryMetaData has fired, so the
                // program must wait for it before feeding any video.
                if (!summaryMeta.Task.Wait(TIMEOUT_MS))
                {
                    return Fail("CallbackSummaryMetaData");
                }
                List<TimeSection> videoSpans = summaryMeta.Task.Result.Item1;
                Console.WriteLine("CallbackSummaryMetaData: video to fetch {0}, summary length {1} ms", Spans(videoSpans), summaryMeta.Task.Result.Item2);

                // C# evaluates the arguments from left to right, so for each i the video file is
                // handed over by SetVideoDataInfo before OnChunkFinish(i) marks that chunk
                // finished.
                for (int i = 0; i < videoSpans.Count; i++)
                {
                    Console.WriteLine("SetVideoDataInfo: {0}, OnChunkFinish({1}): {2}", manager.SetVideoDataInfo(WriteIncoming(incomingDir, videoSpans[i], ".avi")), i, manager.OnChunkFinish(i));
                }
                // CompleteVideoData is called only after every chunk has been handed over and
                // finished. CallbackCompleteSummary is then awaited before the session folder is
                // read.
                Console.WriteLine("CompleteVideoData: {0}", manager.CompleteVideoData());
                if (!summaryComplete.Task.Wait(TIMEOUT_MS))
                {
                    return Fail("CallbackCompleteSummary");
                }
                // The names of the *.data files found in the session folder are listed as evidence
                // that a result was written.
                Console.WriteLine("CallbackCompleteSummary: {0} in {1}", string.Join(", ", Directory.GetFiles(manager.CurrentSessionFullPath(), "*.data").Select(Path.GetFileName)), sessionName);

                Console.WriteLine("PlaybackVideoFrame(0, 1): {0}", manager.PlaybackVideoFrame(0, 1.0f));
                if (!playbackEnd.Task.Wait(TIMEOUT_MS))
                {
                    return Fail("the end of playback");
                }
                Console.WriteLine("Playback ended after {0} frames", frameCount);

                // The position and the summary time are passed as they stand; the three times that
                // come back are printed without checking them.
                EventInfo eventInfo = manager.GetEventInfo(new Point(160, 120), 1500);
                Console.WriteLine("GetEventInfo(160, 120, 1500 ms): start {0}, end {1}, occurrence {2}", eventInfo.EventStartTime, eventInfo.EventEndTime, eventInfo.EventOccurrenceTime);

                // The viewer file must exist before export, so one is written with short text
                // content.
                string viewerPath = Path.Combine(incomingDir, "viewer.bin");
                File.WriteAllText(viewerPath, "viewer");
                // The destination sits beside workDir with ".sec" added to its name. For example,
                // a workDir of C:\tmp\vsmexample gives C:\tmp\vsmexample.sec.
                string destPath = Path.GetDirectoryName(workDir) + "\\" + Path.GetFileName(workDir) + ".sec";
                Console.WriteLine("ExportResultVideo({0}): {1}", destPath, manager.ExportResultVideo(destPath, viewerPath));
                if (!exportComplete.Task.Wait(TIMEOUT_MS))
                {
                    return Fail("CallbackCompleteExport");
                }
                // These names are rebuilt from workDir rather than from destPath, and they match
                // it only when workDir does not end in a separator.
                Console.WriteLine("CallbackCompleteExport: {0} and {1}", workDir + ".sec", workDir + ".exe");

                Console.WriteLine("GetSessions: {0}", string.Join(", ", manager.GetSessions(workDir)));
            }
            Console.WriteLine("Dispose: done");
            return 0;
        }

        /// <summary>
        /// Writes a file as a host's recorder would hand it over: its span in its last two '_' fields.
        /// </summary>
        private static string WriteIncoming(string incomingDir, TimeSection span, string extension)
        {
            // The start and end of the span form the last two '_' fields before the extension,
            // which is where VSMCacheManager reads a cached file's span from.
            string fileName = string.Format("CAM1_{0}_{1}{2}", VideoSummaryUtil.GetStringOfDateTime(span.StartTime), VideoSummaryUtil.GetStringOfDateTime(span.EndTime), extension);
            // The file's content is just its own name; only the name is what carries the span.
            File.WriteAllText(Path.Combine(incomingDir, fileName), fileName);
            // The returned path is the one handed to the manager.
            return incomingDir + "\\" + fileName;
        }

        private static string Spans(List<TimeSection> spans)
        {
            // An empty list prints as "none"; otherwise each span prints as start-end in HH:mm:ss,
            // separated by commas.
            return spans.Count == 0 ? "none" : string.Join(", ", spans.Select(span => span.StartTime.ToString("HH:mm:ss") + "-" + span.EndTime.ToString("HH:mm:ss")));
        }

        /// <summary>
        /// Reports which callback was missed and gives Main its exit code of 1.
        /// </summary>
        private static int Fail(string awaited)
        {
            Console.WriteLine("No {0} within {1} ms", awaited, TIMEOUT_MS);
            return 1;
        }
    }
}
