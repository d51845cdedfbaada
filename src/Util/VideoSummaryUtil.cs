using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using VSM.Cache;

namespace VSM.Util
{
    /// <summary>
    /// @brief 비디오 요약에 필요한 기본 Method들이 구현되어있는 class.
    /// </summary>
    public class VideoSummaryUtil
    {
        /// <summary>
        /// 주어진 Filepath, Instance에 대한 저장 Method.
        /// 성공시 true, 실패시 false를 return.
        /// </summary>
        public static bool SaveSessionInfo(string filePath, SessionInfo info)
        {
            try
            {
                using (TextWriter tw = new StreamWriter(filePath))
                {
                    XmlSerializer sessionInfoSerializer = new XmlSerializer(info.GetType());
                    sessionInfoSerializer.Serialize(tw, info);
                    tw.Close();
                }
            }
            catch (Exception e)
            {
                // The full exception text goes to trace output, and callers only get false.
                System.Diagnostics.Trace.WriteLine("[VSM][SaveSessionInfo] FilePath=" + filePath + " Exception Msg=" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 주어진 FilePath를 이용하여 Load하는 Method.
        /// Load 성공시 Instance가 return되며, 실패시 null이 return된다.
        /// </summary>
        public static SessionInfo LoadSessionInfo(string filePath)
        {
            SessionInfo retSessionInfo = null;
            try
            {
                XmlSerializer sessionInfoSerializer = new XmlSerializer(typeof(SessionInfo));
                FileStream fs = new FileStream(filePath, FileMode.Open);
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are refused and no resolver is set, so the document cannot pull in external
                // entities or files while being read.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                // The reader closes the file too, so a document that fails to load leaves no open handle.
                readerSettings.CloseInput = true;
                using (XmlReader reader = XmlReader.Create(fs, readerSettings))
                {
                    retSessionInfo = (SessionInfo) sessionInfoSerializer.Deserialize(reader);
                }
                // Any exception from opening, reading or deserializing is swallowed and the caller
                // only sees null.
                fs.Close();
            }
            catch (Exception)
            {
                return null;
            }
            return retSessionInfo;
        }

        /// <summary>
        /// 주어진 Date를 문자열로 바꾸어 주는 Method.
        /// </summary>
        public static string GetStringOfDateTime(DateTime date)
        {
            // Produces a fixed 14-digit yyyyMMddHHmmss string, e.g. 2:05:09 on 3 Jan 2021 gives
            // "20210103020509". The fixed width keeps these strings sortable as text and
            // splittable out of folder names.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0:D4}", date.Year);
            sb.AppendFormat("{0:D2}", date.Month);
            sb.AppendFormat("{0:D2}", date.Day);
            sb.AppendFormat("{0:D2}", date.Hour);
            sb.AppendFormat("{0:D2}", date.Minute);
            sb.AppendFormat("{0:D2}", date.Second);
            return sb.ToString();
        }

        /// <summary>
        /// 해당 Session에서 주어진 검색시간 및 Overlap Track Id 값에 해당하는 Session 총 개수를 추출해내는 Method.
        /// </summary>
        public static int GetSessionOrderNum(DirectoryInfo sessionCamDirInfo, string startTimeString, string endTimeString, string overlapTrackId)
        {            
            // Folder names are split on '_' and fields 1 to 4 are read by position, so each
            // subfolder here must have at least five '_' fields or the indexing throws. Field 4
            // must parse as an integer or Convert.ToInt32 throws.
            DirectoryInfo[] detectedDirInfoAry = sessionCamDirInfo.GetDirectories();
            int totalCount = -1;
            foreach (DirectoryInfo dirInfo in detectedDirInfoAry)
            {
                string[] subStr = dirInfo.ToString().Split('_');
                if (startTimeString.Equals(subStr[1])
                    && endTimeString.Equals(subStr[2])
                    && overlapTrackId.Equals(subStr[3]))
                {
                    int chNum = System.Convert.ToInt32(subStr[4]);
                    if (chNum > totalCount)
                    {
                        totalCount = chNum;
                    }
                }
            }
            // Starting from -1 makes an empty or unmatched folder give 0. For example, matching
            // suffixes 0 and 2 give 3, one past the highest suffix seen, not the number of
            // matches.
            return totalCount + 1;
        }

        /// <summary>
        /// 주어진 Camera Number에 해당하는 Directory Name을 return하는 Method.
        /// CAM001
        /// </summary>
        public static string GetCameraDirName(string cameraNum)
        {
            return string.Format("CAM{0}", cameraNum);
        }

        /// <summary>
        /// 주어진 Overlap Track Id에 해당하는 Directory Name을 return하는 Method.
        /// 0001
        /// </summary>
        public static string GetOverlapTrackIdDirName(int overlapTrackId)
        {
            // Pads to four digits, so 1 becomes "0001"; values of 10000 or more come out longer.
            return string.Format("{0:D4}", overlapTrackId);
        }

        /// <summary>
        /// 주어진 DirPath에 디렉토리가 있는지 확인하여 DirectoryInfo를 return하는 Method.
        /// 만약 directory가 생성되있지 않다면, 이를 생성한다.
        /// </summary>
        public static DirectoryInfo CheckDirPath(string dirPath)
        {
            DirectoryInfo camDirInfo = null;
            try
            {
                if (Directory.Exists(dirPath))
                {
                    camDirInfo = new DirectoryInfo(dirPath);
                }
                else
                {
                    // CreateDirectory also creates any missing parent folders. Any failure, such
                    // as a bad path or access denied, returns null rather than throwing.
                    camDirInfo = Directory.CreateDirectory(dirPath);
                }
            }
            catch
            {                
                camDirInfo = null;
            }
            return camDirInfo;
        }

        /// <summary>
        /// 주어진 Directory안에 VSMSessoin Foler가 있는지 확인후 있다면, 해당 session name을 String으로 모두 return.
        /// </summary>
        public static List<String> GetSessionNames(DirectoryInfo videoSummaryDirInfo)
        {
            List<String> retStrList = new List<String>();
            if (videoSummaryDirInfo != null)
            {
                foreach (DirectoryInfo camInfo in videoSummaryDirInfo.GetDirectories())
                {
                    List<DirectoryInfo> detectedSessionList = camInfo.GetDirectories().ToList<DirectoryInfo>();
                    foreach (DirectoryInfo dirInfo in detectedSessionList)
                    {                        
                        string rawName = dirInfo.Name;
                        String[] strList = rawName.Split('_');
                        // Folders whose last '_' field is "backup" are skipped. Only folders
                        // holding at least one *.data file are listed, and they are listed by bare
                        // name with no camera folder prefix.
                        if (strList.LastOrDefault() != "backup")
                        {
                            String[] fileEntries = Directory.GetFiles(dirInfo.FullName, "*.data");
                            if (fileEntries.Length != 0)
                            {
                                retStrList.Add(rawName);
                            }
                        }
                    }
                }
            }
            return retStrList;
        }

        /// <summary>
        /// 주어진 session name에서 camera number를 추출하여 return.
        /// </summary>
        public static string GetCameraNumFromSessionName(string sessionName)
        {
            string retStr = string.Empty;
            string[] subStrList = sessionName.Split('_');
            string rawName = subStrList.FirstOrDefault();

            if (string.IsNullOrEmpty(rawName))
            {
                return string.Empty;
            }

            try
            {
                // Drops the first three characters, the width of the "CAM" prefix from
                // GetCameraDirName. A first field shorter than three characters throws and comes
                // back as an empty string.
                string numStr = rawName.Remove(0, 3);
                retStr = numStr;
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return retStr;
        }
        /// <summary>
        /// 주어진 session name에서 overlap tracker id를 추출하여 return.
        /// </summary>
        public static int GetOverlapTrackIdFromSessionName(string sessionName)
        {
            int retNum = int.MinValue;
            string[] subStrList = sessionName.Split('_');
            // A name with fewer than four fields has no Overlap Track Id field, and gives -1 below.
            string numStr = subStrList.Length > 3 ? subStrList[3] : null;

            if (string.IsNullOrEmpty(numStr))
            {
                return -1;
            }

            try
            {
                retNum = System.Convert.ToInt32(numStr);
            }
            catch (Exception)
            {
                return -1;
            }

            return retNum;
        }

        /// <summary>
        /// 주어진 session name에서 start time와 end time를 추출하여 return.
        /// </summary>
        public static TimeSection GetTotalTimeFromSessionName(string sessionName)
        {
            string[] subStrList = sessionName.Split('_');
            TimeSection retTimeSection = new TimeSection();

            // Fields 1 and 2 are the start and end times in the format GetStringOfDateTime writes.
            // Missing fields throw here.
            string startStr = subStrList[1];
            string endStr = subStrList[2];

            DateTime startTime = VSMCacheManager.StringToDateTime(startStr);
            DateTime endTime = VSMCacheManager.StringToDateTime(endStr);

            retTimeSection.StartTime = startTime;
            retTimeSection.EndTime = endTime;

            return retTimeSection;
        }

        /// <summary>
        /// 주어진 dirInfo하단에 있는 모든 파일 및 하부 Directory의 수를 모두 합친 숫자를 return.
        /// 이때, 해당 dirInfo의 개수도 총합산에 합해지게 된다. 이로기 때문에, 전체 데이터 체크에 대한 Progressbar를 구 할 수 있다.
        /// </summary>
        public static int GetTotalCountFile_N_Dir(DirectoryInfo dirInfo)
        {
            int totalFileSum = 0;
            // The root folder itself is counted once here, so an empty folder yields 1 and a
            // progress total is never zero.
            totalFileSum++;
            Rec_TotalCountFile_N_Dir(dirInfo, ref totalFileSum);
            return totalFileSum;
        }

        /// <summary>
        /// Each level adds its direct subfolders and files, then recurses. A folder with two files
        /// and one subfolder holding three files counts 1 + 2 + 3, plus the 1 added by the caller
        /// for the root.
        /// </summary>
        private static void Rec_TotalCountFile_N_Dir(DirectoryInfo dirInfo, ref int totalSum)
        {
            DirectoryInfo[] detectDirList = dirInfo.GetDirectories();
            totalSum += detectDirList.Length;
            totalSum += dirInfo.GetFiles().Length;

            foreach (DirectoryInfo subDir in detectDirList)
            {
                Rec_TotalCountFile_N_Dir(subDir, ref totalSum);
            }
        }
    } 
}
