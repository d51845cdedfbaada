using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using VSM.Util;

namespace VSM.Cache
{
    /// <summary>
    /// @brief OriginalFiles 폴더에 캐쉬된 원본 메타, 비디오 파일을 관리하는 class.
    /// 캐쉬된 파일 이름의 마지막 두 '_' 필드(확장자 앞)는 GetStringOfDateTime 형식의 시작, 종료 시간이다.
    /// ex) CAM1_20261213100000_20261213100030.meta. 파일의 구간은 양 끝의 초를 모두 포함한다.
    /// </summary>
    public static class VSMCacheManager
    {
        // GetStringOfDateTime이 쓰는 형식.
        private const string DATE_TIME_FORMAT = "yyyyMMddHHmmss";
        // 파일 이름에서 시작, 종료 시간을 구하지 못했을 때의 값.
        private static readonly DateTime PARSE_FAIL_START_TIME = new DateTime(1, 1, 1, 0, 0, 0);
        private static readonly DateTime PARSE_FAIL_END_TIME = new DateTime(9999, 9, 9, 9, 9, 9);

        /// <summary>
        /// GetStringOfDateTime으로 만든 문자열(yyyyMMddHHmmss)을 DateTime으로 바꾸어 주는 Method.
        /// </summary>
        public static DateTime StringToDateTime(string dateString)
        {
            return DateTime.ParseExact(dateString, DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 파일 이름에서 시작 시간을 추출. 실패시 0001-01-01 00:00:00을 return.
        /// </summary>
        public static DateTime GetStartTime(string filePath)
        {
            return GetTimeOfField(filePath, 0, PARSE_FAIL_START_TIME);
        }

        /// <summary>
        /// 파일 이름에서 종료 시간을 추출. 실패시 9999-09-09 09:09:09를 return.
        /// </summary>
        public static DateTime GetEndTime(string filePath)
        {
            return GetTimeOfField(filePath, 1, PARSE_FAIL_END_TIME);
        }

        /// <summary>
        /// 메타 파일 이름의 구간 정보("시작_종료")를 TimeSec.Meta 위치에 담아 return.
        /// </summary>
        public static string[] GetMetaFileTimeSecInfo(string fileName)
        {
            return GetTimeSecInfo(fileName, TimeSec.Meta);
        }

        /// <summary>
        /// 비디오 파일 이름의 구간 정보("시작_종료")를 TimeSec.Video 위치에 담아 return.
        /// </summary>
        public static string[] GetVideoFileTimeSecInfo(string fileName)
        {
            return GetTimeSecInfo(fileName, TimeSec.Video);
        }

        /// <summary>
        /// 주어진 Meta 또는 Video 폴더에서 timeSection과 겹치는 파일의 경로를 시간 순으로 return.
        /// </summary>
        public static List<string> GetFilePathList(DirectoryInfo dirInfo, TimeSection timeSection, int overlapTrackId, TimeSec timeSec, GetTimeSecDelegate getTimeSec)
        {
            return GetFileTimeSectionList(dirInfo, timeSec, getTimeSec)
                .Where(file => IsOverlapped(file.Value, timeSection))
                .Select(file => file.Key)
                .ToList();
        }

        /// <summary>
        /// 카메라 폴더 하단의 Overlap Track Id, Meta 또는 Video 폴더에 캐쉬된 파일이 덮지 않는 timeSection의 구간들을 시간 순으로 return.
        /// 모두 캐쉬되어 있다면 빈 List를 return.
        /// </summary>
        public static List<TimeSection> GetTimeSectionList(DirectoryInfo camDirInfo, TimeSection timeSection, int overlapTrackId, TimeSec timeSec, GetTimeSecDelegate getTimeSec)
        {
            List<TimeSection> retList = new List<TimeSection>();
            DateTime uncoveredStartTime = timeSection.StartTime;
            foreach (TimeSection fileTimeSection in GetFileTimeSectionList(GetOriginDirInfo(camDirInfo, overlapTrackId, timeSec), timeSec, getTimeSec).Select(file => file.Value))
            {
                if (fileTimeSection.EndTime < uncoveredStartTime || fileTimeSection.StartTime > timeSection.EndTime)
                {
                    continue;
                }
                if (fileTimeSection.StartTime > uncoveredStartTime)
                {
                    retList.Add(new TimeSection(uncoveredStartTime, fileTimeSection.StartTime.AddSeconds(-1)));
                }
                uncoveredStartTime = fileTimeSection.EndTime.AddSeconds(1);
            }
            if (uncoveredStartTime <= timeSection.EndTime)
            {
                retList.Add(new TimeSection(uncoveredStartTime, timeSection.EndTime));
            }
            return retList;
        }

        /// <summary>
        /// 세션이 사용한 원본 메타, 비디오 파일 중 같은 카메라, Overlap Track Id의 다른 세션이 사용하지 않는 파일의 경로를 return.
        /// 세션 폴더가 이미 지워졌을 수 있으므로, 카메라 번호, 구간, Overlap Track Id는 세션 폴더 이름에서 구한다.
        /// </summary>
        public static List<string> GetDeleteOriginPathList(string sessionDirPath, string videoSummaryDirPath, DirectoryInfo originalDirInfo)
        {
            string sessionName = sessionDirPath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries).Last();
            string camDirName = VideoSummaryUtil.GetCameraDirName(VideoSummaryUtil.GetCameraNumFromSessionName(sessionName));
            int overlapTrackId = VideoSummaryUtil.GetOverlapTrackIdFromSessionName(sessionName);
            TimeSection sessionTimeSection = VideoSummaryUtil.GetTotalTimeFromSessionName(sessionName);

            // 자신의 backup 폴더는 다른 세션으로 센다. 취소하면 그 결과가 복원되어 원본을 계속 쓴다.
            List<TimeSection> otherSessionTimeList = new List<TimeSection>();
            string sessionCamDirPath = string.Format("{0}{1}\\", videoSummaryDirPath, camDirName);
            if (Directory.Exists(sessionCamDirPath))
            {
                foreach (DirectoryInfo dirInfo in new DirectoryInfo(sessionCamDirPath).GetDirectories())
                {
                    if (dirInfo.Name.Equals(sessionName) || VideoSummaryUtil.GetOverlapTrackIdFromSessionName(dirInfo.Name) != overlapTrackId)
                    {
                        continue;
                    }
                    otherSessionTimeList.Add(VideoSummaryUtil.GetTotalTimeFromSessionName(dirInfo.Name));
                }
            }

            DirectoryInfo originalCamDirInfo = new DirectoryInfo(string.Format("{0}{1}\\", originalDirInfo.FullName, camDirName));
            List<KeyValuePair<string, TimeSection>> originFileList = GetFileTimeSectionList(GetOriginDirInfo(originalCamDirInfo, overlapTrackId, TimeSec.Meta), TimeSec.Meta, GetMetaFileTimeSecInfo);
            originFileList.AddRange(GetFileTimeSectionList(GetOriginDirInfo(originalCamDirInfo, overlapTrackId, TimeSec.Video), TimeSec.Video, GetVideoFileTimeSecInfo));

            return originFileList
                .Where(file => IsOverlapped(file.Value, sessionTimeSection) && !otherSessionTimeList.Any(otherTime => IsOverlapped(file.Value, otherTime)))
                .Select(file => file.Key)
                .ToList();
        }

        /// <summary>
        /// 파일 이름(확장자 제외)의 마지막 두 '_' 필드를 return. 없으면 null.
        /// </summary>
        private static string[] GetTimeFields(string filePath)
        {
            string fileName = filePath.Split('\\', '/').Last();
            int dotIndex = fileName.LastIndexOf('.');
            if (dotIndex > 0)
            {
                fileName = fileName.Substring(0, dotIndex);
            }
            string[] fields = fileName.Split('_');
            if (fields.Length < 2)
            {
                return null;
            }
            return new string[] { fields[fields.Length - 2], fields[fields.Length - 1] };
        }

        /// <summary>
        /// 파일 이름의 fieldIndex 번째 시간 필드(0: 시작, 1: 종료)를 DateTime으로 return. 실패시 failTime.
        /// </summary>
        private static DateTime GetTimeOfField(string filePath, int fieldIndex, DateTime failTime)
        {
            DateTime time;
            string[] timeFields = GetTimeFields(filePath);
            if (timeFields == null || !DateTime.TryParseExact(timeFields[fieldIndex], DATE_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                return failTime;
            }
            return time;
        }

        /// <summary>
        /// TimeSec으로 index되는 배열에서 timeSec 위치에 파일의 구간 정보("시작_종료")를 담아 return.
        /// </summary>
        private static string[] GetTimeSecInfo(string fileName, TimeSec timeSec)
        {
            string[] timeSecInfo = new string[Enum.GetValues(typeof(TimeSec)).Length];
            string[] timeFields = GetTimeFields(fileName);
            if (timeFields != null)
            {
                timeSecInfo[(int)timeSec] = string.Join("_", timeFields);
            }
            return timeSecInfo;
        }

        /// <summary>
        /// camDir\[Overlap Track Id]\Meta\ 또는 camDir\[Overlap Track Id]\Video\ 폴더.
        /// </summary>
        private static DirectoryInfo GetOriginDirInfo(DirectoryInfo camDirInfo, int overlapTrackId, TimeSec timeSec)
        {
            return new DirectoryInfo(string.Format("{0}{1}\\{2}\\", camDirInfo.FullName, VideoSummaryUtil.GetOverlapTrackIdDirName(overlapTrackId), timeSec));
        }

        /// <summary>
        /// 폴더 안에서 구간을 읽을 수 있는 파일들의 경로와 구간을 시작 시간 순으로 return.
        /// </summary>
        private static List<KeyValuePair<string, TimeSection>> GetFileTimeSectionList(DirectoryInfo dirInfo, TimeSec timeSec, GetTimeSecDelegate getTimeSec)
        {
            List<KeyValuePair<string, TimeSection>> retList = new List<KeyValuePair<string, TimeSection>>();
            if (!dirInfo.Exists)
            {
                return retList;
            }
            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                string timeSecInfo = getTimeSec(fileInfo.Name)[(int)timeSec];
                if (string.IsNullOrEmpty(timeSecInfo))
                {
                    continue;
                }
                DateTime startTime = GetStartTime(timeSecInfo);
                DateTime endTime = GetEndTime(timeSecInfo);
                if (startTime == PARSE_FAIL_START_TIME || endTime == PARSE_FAIL_END_TIME)
                {
                    continue;
                }
                retList.Add(new KeyValuePair<string, TimeSection>(fileInfo.FullName, new TimeSection(startTime, endTime)));
            }
            return retList.OrderBy(file => file.Value.StartTime).ToList();
        }

        /// <summary>
        /// 양 끝을 포함하는 두 구간이 겹치는지 확인.
        /// </summary>
        private static bool IsOverlapped(TimeSection first, TimeSection second)
        {
            return first.StartTime <= second.EndTime && first.EndTime >= second.StartTime;
        }
    }
}
