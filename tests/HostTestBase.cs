using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VSM.Util;
using Xunit;

// The engine is one shared instance: no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VSM.Tests
{
    /// <summary>
    /// Does a host's part around a VideoSummaryManager: a working folder of its own with no '_' in its
    /// path, input files handed over with a backslash before their names, and waits for callbacks.
    /// </summary>
    public abstract class HostTestBase : IDisposable
    {
        protected const int TIMEOUT_MS = 10000;
        protected static readonly DateTime Start = new DateTime(2026, 12, 13, 10, 0, 0);
        protected readonly string WorkDir;
        protected VideoSummaryManager Manager;

        protected HostTestBase()
        {
            WorkDir = Path.Combine(Path.GetTempPath(), "vsmtest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(WorkDir, "in"));
            Manager = NewManager();
        }

        public void Dispose()
        {
            Manager.Dispose();
            Directory.Delete(WorkDir, true);
        }

        protected VideoSummaryManager NewManager()
        {
            VideoSummaryManager manager = new VideoSummaryManager();
            manager.CallbackError += (code, msg) => Console.Error.WriteLine(code + " " + msg);
            Assert.Equal(ResultCode.SUCCESS_OK, manager.SetWorkingDir(WorkDir));
            return manager;
        }

        protected static TimeSection Span(int fromSec, int toSec)
        {
            return new TimeSection(Start.AddSeconds(fromSec), Start.AddSeconds(toSec));
        }

        /// <summary>A cached file's name: its span in its last two '_' fields.</summary>
        protected static string FileName(TimeSection span, string extension)
        {
            return "CAM1_" + VideoSummaryUtil.GetStringOfDateTime(span.StartTime) + "_" + VideoSummaryUtil.GetStringOfDateTime(span.EndTime) + extension;
        }

        /// <summary>Writes a file in the input folder and gives its path as the library takes it.</summary>
        protected string InputFile(string name)
        {
            File.WriteAllText(Path.Combine(WorkDir, "in", name), name);
            return Path.Combine(WorkDir, "in") + "\\" + name;
        }

        protected string CachePath(string kind, TimeSection span)
        {
            return Path.Combine(WorkDir, "OriginalFiles", "CAM1", "0000", kind, FileName(span, kind == "Meta" ? ".meta" : ".avi"));
        }

        protected string SessionDir(string name)
        {
            return Path.Combine(WorkDir, "VideoSummaryFiles", "CAM1", name);
        }

        protected string CreateSession(int fromSec, int toSec)
        {
            string name;
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.CreateSession(Span(fromSec, toSec), 1, 0, out name));
            return name;
        }

        /// <summary>
        /// Starts the summary and hands over one meta file for each part that it asks for (or the
        /// given spans); gives what CallbackSummaryMetaData brought, once the session has saved it.
        /// </summary>
        protected Tuple<List<TimeSection>, int> HandOverMeta(string name, params TimeSection[] metaSpans)
        {
            List<TimeSection> required = Manager.StartSummary();
            TaskCompletionSource<Tuple<List<TimeSection>, int>> summaryMeta = new TaskCompletionSource<Tuple<List<TimeSection>, int>>();
            dNotify_Summary_Meta handler = (list, length) => summaryMeta.TrySetResult(Tuple.Create(list.ToList(), length));
            Manager.CallbackSummaryMetaData += handler;
            List<string> files = (metaSpans.Length > 0 ? metaSpans.ToList() : required).Select(span => InputFile(FileName(span, ".meta"))).ToList();
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetMetaDataInfo(files));
            Tuple<List<TimeSection>, int> result = Wait(summaryMeta);
            Manager.CallbackSummaryMetaData -= handler;
            WaitUntil(() => SavedSessionInfo(name).Contains("<SummaryLength>" + result.Item2 + "</SummaryLength>"));
            return result;
        }

        /// <summary>
        /// SessionInfo.xml as it is on disk, read without keeping the library from writing it.
        /// </summary>
        protected string SavedSessionInfo(string name)
        {
            try
            {
                using (FileStream stream = new FileStream(Path.Combine(SessionDir(name), "SessionInfo.xml"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (IOException)
            {
                return "";
            }
        }

        protected void HandOverVideoAndComplete(List<TimeSection> videoSpans)
        {
            TaskCompletionSource<bool> complete = new TaskCompletionSource<bool>();
            dNotify_Complete handler = () => complete.TrySetResult(true);
            Manager.CallbackCompleteSummary += handler;
            for (int i = 0; i < videoSpans.Count; i++)
            {
                Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetVideoDataInfo(InputFile(FileName(videoSpans[i], ".avi"))));
                Assert.Equal(ResultCode.SUCCESS_OK, Manager.OnChunkFinish(i));
            }
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.CompleteVideoData());
            Wait(complete);
            Manager.CallbackCompleteSummary -= handler;
        }

        /// <summary>A whole summary of camera 1, id 0, as a host makes it.</summary>
        protected string Summarize(int fromSec, int toSec, int density)
        {
            string name = CreateSession(fromSec, toSec);
            Assert.Equal(ResultCode.SUCCESS_OK, Manager.SetDensity(density));
            HandOverVideoAndComplete(HandOverMeta(name).Item1);
            return name;
        }

        protected static T Wait<T>(TaskCompletionSource<T> source)
        {
            Assert.True(source.Task.Wait(TIMEOUT_MS), "the callback did not arrive");
            return source.Task.Result;
        }

        protected static void WaitUntil(Func<bool> condition)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(TIMEOUT_MS);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
