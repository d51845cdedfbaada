// Stand-in for the native video summary engine behind VSWWrapper, which can't be had here (a whole
// video engine and renderer). It keeps what it is given and computes each answer from it: chunks from
// the meta files' spans (read from their names by the cache's convention), the summary length from the
// chunks and the density, blank frames whose xml names the original time they stand for, and a plain
// *.data result file that a reopened session loads again. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VSM;
using VSM.Cache;

namespace VSW
{
    public class VSWWrapper : IDisposable
    {
        private static readonly VSWWrapper instance = new VSWWrapper();

        public static VSWWrapper Instance
        {
            get { return instance; }
        }

        public event ErrorDelegate ErrorEvent;
        public event ProgressDelegate ProgressMetaEvent;
        public event CompleteDelegate CompleteMetaEvent;
        public event ProgressDelegate ProgressSummaryEvent;
        public event CompleteDelegate CompleteSummaryEvent;
        public event OutputVideoDelegate OutputVideoEvent;
        public event ProgressDelegate ProgressExportEvent;

        private const int FRAME_WIDTH = 320;
        private const int FRAME_HEIGHT = 240;
        private const int WORK_STEPS = 10;
        private const int WORK_STEP_MS = 30;
        private const string RESULT_FILE_NAME = "Summary.data";

        private readonly object syncRoot = new object();

        // settings
        private string resultPath;
        private TimeSection summaryTime;
        private int density;
        private VSWMDPolygon[] roi, exclusive;
        private VSWMDPolyLine[] line;
        private bool isOSD;
        private TimeZoneInfo timeZone;
        private int maxWorkingSetMem, maxVirtualMem;

        // summary
        private List<TimeSection> metaTimeList;
        private List<string> videoFileList;
        private List<TimeSection> finishedChunkList;
        private List<TimeSection> chunkList;
        private bool isStarted;
        // ms of summary produced so far; -1 while nothing is produced
        private int producedLength;
        private CancellationTokenSource summaryCancel;
        private CancellationTokenSource exportCancel;

        private VSWWrapper()
        {
            VSWInitInstance();
        }

        public VSWResultCode VSWInitInstance()
        {
            lock (syncRoot)
            {
                StopThreads();
                resultPath = null;
                summaryTime = null;
                density = 1;
                roi = exclusive = null;
                line = null;
                isOSD = false;
                timeZone = null;
                maxWorkingSetMem = maxVirtualMem = 0;
                ResetSummary();
            }
            return ResultCode.SUCCESS_OK;
        }

        public VSWResultCode VSWExitInstance()
        {
            lock (syncRoot)
            {
                StopThreads();
            }
            return ResultCode.SUCCESS_OK;
        }

        public void Dispose()
        {
            VSWExitInstance();
        }

        #region Settings
        /// <summary>
        /// The session folder; a result of an earlier run there is loaded, so that it plays again.
        /// </summary>
        public VSWResultCode VSWSetResultPath(string dirPath)
        {
            lock (syncRoot)
            {
                ResetSummary();
                resultPath = dirPath;
                string[] resultFiles = Directory.Exists(dirPath) ? Directory.GetFiles(dirPath, "*.data") : new string[0];
                if (resultFiles.Length > 0)
                {
                    // line 1: density, then one line "startTicks endTicks" for each chunk
                    string[] lines = File.ReadAllLines(resultFiles[0]);
                    density = int.Parse(lines[0]);
                    chunkList = lines.Skip(1).Select(chunkLine => chunkLine.Split(' '))
                        .Select(ticks => new TimeSection(new DateTime(long.Parse(ticks[0])), new DateTime(long.Parse(ticks[1])))).ToList();
                    producedLength = GetSummaryLength();
                }
            }
            return ResultCode.SUCCESS_OK;
        }

        public VSWResultCode VSWSetSummaryTime(DateTime startTime, DateTime endTime)
        {
            lock (syncRoot)
            {
                summaryTime = new TimeSection(startTime, endTime);
            }
            return ResultCode.SUCCESS_OK;
        }

        public VSWResultCode VSWSetFilter(VSWMDPolygon[] roi, int roiCount, VSWMDPolygon[] exclusive, int exclusiveCount, VSWMDPolyLine[] line, int lineCount)
        {
            lock (syncRoot)
            {
                this.roi = roi.Take(roiCount).ToArray();
                this.exclusive = exclusive.Take(exclusiveCount).ToArray();
                this.line = line.Take(lineCount).ToArray();
            }
            return ResultCode.SUCCESS_OK;
        }

        public VSWResultCode VSWSetDensity(int density)
        {
            if (density < 1)
            {
                return ResultCode.ERROR_NEED_DENSITY_VALUE;
            }
            lock (syncRoot)
            {
                this.density = density;
            }
            return ResultCode.SUCCESS_OK;
        }

        public VSWResultCode VSWSetOSD(bool isOn)
        {
            isOSD = isOn;
            return ResultCode.SUCCESS_OK;
        }

        public VSWResultCode VSWSetTimeZone(TimeZoneInfo timeZoneInfo)
        {
            if (timeZoneInfo == null)
            {
                return ResultCode.ERROR_NEED_TIME_ZONE_INFO;
            }
            timeZone = timeZoneInfo;
            return ResultCode.SUCCESS_OK;
        }

        public VSWResultCode VSWSetLimitMemory(int maxWorkingSetMem, int maxVirtualMem)
        {
            this.maxWorkingSetMem = maxWorkingSetMem;
            this.maxVirtualMem = maxVirtualMem;
            return ResultCode.SUCCESS_OK;
        }
        #endregion

        #region Meta
        public VSWResultCode VSWAddMetaFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return ResultCode.ERROR_FILE_NOT_FOUND_IN_PATH;
            }
            DateTime startTime = VSMCacheManager.GetStartTime(filePath);
            DateTime endTime = VSMCacheManager.GetEndTime(filePath);
            if (startTime == new DateTime(1, 1, 1, 0, 0, 0) || endTime == new DateTime(9999, 9, 9, 9, 9, 9))
            {
                return ResultCode.ERROR_INVALID_FORMAT;
            }
            lock (syncRoot)
            {
                metaTimeList.Add(new TimeSection(startTime, endTime));
            }
            return ResultCode.SUCCESS_OK;
        }

        /// <summary>
        /// Makes the chunks: the parts of the summary time that the meta files cover, spans that
        /// overlap or meet at the next second merged. Progress and completion follow on a thread.
        /// </summary>
        public VSWResultCode VSWCompleteMetaData()
        {
            CancellationToken token;
            lock (syncRoot)
            {
                if (metaTimeList.Count == 0)
                {
                    return ResultCode.ERROR_NEED_META_FILE;
                }
                List<TimeSection> mergedList = new List<TimeSection>();
                foreach (TimeSection metaTime in metaTimeList.OrderBy(time => time.StartTime))
                {
                    TimeSection last = mergedList.LastOrDefault();
                    if (last != null && metaTime.StartTime <= last.EndTime.AddSeconds(1))
                    {
                        last.EndTime = metaTime.EndTime > last.EndTime ? metaTime.EndTime : last.EndTime;
                    }
                    else
                    {
                        mergedList.Add(new TimeSection(metaTime.StartTime, metaTime.EndTime));
                    }
                }
                chunkList = new List<TimeSection>();
                producedLength = -1;
                foreach (TimeSection merged in mergedList)
                {
                    DateTime startTime = merged.StartTime > summaryTime.StartTime ? merged.StartTime : summaryTime.StartTime;
                    DateTime endTime = merged.EndTime < summaryTime.EndTime ? merged.EndTime : summaryTime.EndTime;
                    if (startTime <= endTime)
                    {
                        chunkList.Add(new TimeSection(startTime, endTime));
                    }
                }
                token = summaryCancel.Token;
            }
            StartThread(() =>
            {
                if (!RunSteps(token, WORK_STEPS, step => Raise(ProgressMetaEvent, 100.0f * step / WORK_STEPS)))
                {
                    return;
                }
                CompleteDelegate complete = CompleteMetaEvent;
                if (!token.IsCancellationRequested && complete != null)
                {
                    complete();
                }
            });
            return ResultCode.SUCCESS_OK;
        }

        public int VSWGetChunk(out DateTime[] chunkTimes)
        {
            lock (syncRoot)
            {
                chunkTimes = chunkList.SelectMany(chunk => new DateTime[] { chunk.StartTime, chunk.EndTime }).ToArray();
                return chunkList.Count;
            }
        }

        /// <summary>
        /// The chunks' total length in ms divided by the density.
        /// </summary>
        public int VSWGetSummaryLength()
        {
            lock (syncRoot)
            {
                return GetSummaryLength();
            }
        }
        #endregion

        #region Video and production
        public VSWResultCode VSWAddVideoFile(string filePath)
        {
            lock (syncRoot)
            {
                videoFileList.Add(filePath);
            }
            return ResultCode.SUCCESS_OK;
        }

        public VSWResultCode VSWSetChunkFinish(DateTime startTime, DateTime endTime)
        {
            lock (syncRoot)
            {
                finishedChunkList.Add(new TimeSection(startTime, endTime));
            }
            return ResultCode.SUCCESS_OK;
        }

        public VSWResultCode VSWStartSummary()
        {
            lock (syncRoot)
            {
                if (chunkList.Count == 0)
                {
                    return ResultCode.ERROR_NEED_META_FILE;
                }
                isStarted = true;
            }
            return ResultCode.SUCCESS_OK;
        }

        /// <summary>
        /// Produces the summary on a thread in steps, then writes the result file.
        /// </summary>
        public VSWResultCode VSWCompleteVideoData()
        {
            CancellationToken token;
            int summaryLength;
            string resultFilePath;
            string resultText;
            lock (syncRoot)
            {
                if (!isStarted)
                {
                    return ResultCode.ERROR_FAIL;
                }
                token = summaryCancel.Token;
                summaryLength = GetSummaryLength();
                resultFilePath = Path.Combine(resultPath, RESULT_FILE_NAME);
                resultText = density + Environment.NewLine + string.Join(Environment.NewLine, chunkList.Select(chunk => chunk.StartTime.Ticks + " " + chunk.EndTime.Ticks));
            }
            StartThread(() =>
            {
                if (!RunSteps(token, WORK_STEPS, step =>
                    {
                        producedLength = summaryLength * step / WORK_STEPS;
                        Raise(ProgressSummaryEvent, producedLength);
                    }))
                {
                    return;
                }
                try
                {
                    File.WriteAllText(resultFilePath, resultText);
                }
                catch (Exception e)
                {
                    RaiseError(ResultCode.ERROR_WRITE_XML_FAULT, e.Message);
                    return;
                }
                CompleteDelegate complete = CompleteSummaryEvent;
                if (!token.IsCancellationRequested && complete != null)
                {
                    complete();
                }
            });
            return ResultCode.SUCCESS_OK;
        }

        public VSWResultCode VSWCancelSummary()
        {
            lock (syncRoot)
            {
                ResetSummary();
            }
            return ResultCode.SUCCESS_OK;
        }
        #endregion

        #region Frame and event
        /// <summary>
        /// Answers through OutputVideoEvent from a thread of its own.
        /// </summary>
        public VSWResultCode VSWGetSummaryFrame(int frameTime)
        {
            StartThread(() =>
            {
                TimeSection chunk;
                DateTime originalTime;
                OutputVideoDelegate output = OutputVideoEvent;
                if (output == null)
                {
                    return;
                }
                if (TryGetOriginalTime(frameTime, out chunk, out originalTime))
                {
                    byte[] frameBuffer = new byte[FRAME_WIDTH * FRAME_HEIGHT * 3];
                    string xml = string.Format("<Frame><Time>{0}</Time><OriginalTime>{1:yyyy-MM-ddTHH:mm:ss.fff}</OriginalTime></Frame>", frameTime, originalTime);
                    output(ResultCode.SUCCESS_OK, frameTime, frameBuffer, frameBuffer.Length, FRAME_WIDTH, FRAME_HEIGHT, xml);
                }
                else
                {
                    output(ResultCode.ERROR_NOTIFY_END_FRAME, frameTime, null, 0, 0, 0, null);
                }
            });
            return ResultCode.SUCCESS_OK;
        }

        public VSWResultCode VSWGetEventInfo(float x, float y, int frameTime, out DateTime eventStartTime, out DateTime eventEndTime, out DateTime eventOccurrenceTime)
        {
            TimeSection chunk;
            eventStartTime = eventEndTime = new DateTime();
            if (x < 0 || x >= FRAME_WIDTH || y < 0 || y >= FRAME_HEIGHT || !TryGetOriginalTime(frameTime, out chunk, out eventOccurrenceTime))
            {
                eventOccurrenceTime = new DateTime();
                return ResultCode.ERROR_FAIL;
            }
            eventStartTime = chunk.StartTime;
            eventEndTime = chunk.EndTime;
            return ResultCode.SUCCESS_OK;
        }
        #endregion

        #region Export
        /// <summary>
        /// Writes destPath with the summary's data and the viewer beside it as .exe, on a thread.
        /// </summary>
        public VSWResultCode VSWExportSEC(string sessionDirPath, string destPath, string viewerPath)
        {
            string[] resultFiles = Directory.Exists(sessionDirPath) ? Directory.GetFiles(sessionDirPath, "*.data") : new string[0];
            if (resultFiles.Length == 0)
            {
                return ResultCode.ERROR_EXPORT_SEC_FAIL;
            }
            if (!File.Exists(viewerPath))
            {
                return ResultCode.ERROR_FILE_NOT_FOUND_IN_PATH;
            }
            CancellationTokenSource cancel = new CancellationTokenSource();
            lock (syncRoot)
            {
                if (exportCancel != null)
                {
                    exportCancel.Cancel();
                }
                exportCancel = cancel;
            }
            StartThread(() =>
            {
                try
                {
                    // the last step, 1.0, follows the writes
                    if (!RunSteps(cancel.Token, WORK_STEPS - 1, step => Raise(ProgressExportEvent, (float)step / WORK_STEPS)))
                    {
                        return;
                    }
                    File.Copy(resultFiles[0], destPath, true);
                    File.Copy(viewerPath, Path.ChangeExtension(destPath, ".exe"), true);
                }
                catch (Exception e)
                {
                    RaiseError(ResultCode.ERROR_EXPORT_SEC_FAIL, e.Message);
                    return;
                }
                finally
                {
                    lock (syncRoot)
                    {
                        if (exportCancel == cancel)
                        {
                            exportCancel = null;
                        }
                    }
                }
                if (!cancel.IsCancellationRequested)
                {
                    Raise(ProgressExportEvent, 1.0f);
                }
            });
            return ResultCode.SUCCESS_OK;
        }

        public VSWResultCode VSWCancelExport()
        {
            lock (syncRoot)
            {
                if (exportCancel == null)
                {
                    return ResultCode.WARNING_ALREADY_STOP;
                }
                exportCancel.Cancel();
                exportCancel = null;
            }
            return ResultCode.SUCCESS_OK;
        }
        #endregion

        /// <summary>
        /// Stops the meta parsing and production that run, and forgets the summary.
        /// </summary>
        private void ResetSummary()
        {
            if (summaryCancel != null)
            {
                summaryCancel.Cancel();
            }
            metaTimeList = new List<TimeSection>();
            videoFileList = new List<string>();
            finishedChunkList = new List<TimeSection>();
            chunkList = new List<TimeSection>();
            isStarted = false;
            producedLength = -1;
            summaryCancel = new CancellationTokenSource();
        }

        private void StopThreads()
        {
            if (summaryCancel != null)
            {
                summaryCancel.Cancel();
            }
            summaryCancel = new CancellationTokenSource();
            if (exportCancel != null)
            {
                exportCancel.Cancel();
                exportCancel = null;
            }
        }

        private int GetSummaryLength()
        {
            return (int)(chunkList.Sum(chunk => (chunk.EndTime - chunk.StartTime).TotalMilliseconds) / density);
        }

        /// <summary>
        /// The original time that a produced summary time stands for: scaled back by the density and
        /// laid along the chunks.
        /// </summary>
        private bool TryGetOriginalTime(int frameTime, out TimeSection chunk, out DateTime originalTime)
        {
            lock (syncRoot)
            {
                if (frameTime >= 0 && frameTime <= producedLength)
                {
                    double offsetMs = (double)frameTime * density;
                    foreach (TimeSection chunkTime in chunkList)
                    {
                        double chunkMs = (chunkTime.EndTime - chunkTime.StartTime).TotalMilliseconds;
                        if (offsetMs <= chunkMs)
                        {
                            chunk = chunkTime;
                            originalTime = chunkTime.StartTime.AddMilliseconds(offsetMs);
                            return true;
                        }
                        offsetMs -= chunkMs;
                    }
                }
            }
            chunk = null;
            originalTime = new DateTime();
            return false;
        }

        private void Raise(ProgressDelegate progressEvent, float progress)
        {
            if (progressEvent != null)
            {
                progressEvent(progress);
            }
        }

        private void RaiseError(ResultCode result, string errorMsg)
        {
            ErrorDelegate error = ErrorEvent;
            if (error != null)
            {
                error(result, errorMsg);
            }
        }

        /// <summary>
        /// Works in count steps, reporting each; false when cancelled on the way.
        /// </summary>
        private static bool RunSteps(CancellationToken token, int count, Action<int> report)
        {
            for (int step = 1; step <= count; step++)
            {
                Thread.Sleep(WORK_STEP_MS);
                if (token.IsCancellationRequested)
                {
                    return false;
                }
                report(step);
            }
            return true;
        }

        private static void StartThread(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }
    }
}
