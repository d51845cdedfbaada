/*
 * Holds one session's settings and results for storage as XML. XmlSerializer writes each public
 * read-write property, and the time zone is carried as a string property because TimeZoneInfo
 * itself is skipped.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VSM
{
    /// <summary>
    /// 세션 폴더의 SessionInfo.xml에 저장되는 세션 정보.
    /// </summary>
    public class SessionInfo
    {
        public string SessionName { get; set; }
        public string CameraNumber { get; set; }
        public int OverlapTrackId { get; set; }
        public TimeSection OriginTimeInfo { get; set; }
        public List<TimeSection> ChunkTimeInfoList { get; set; }
        // 서머리 길이 (ms)
        public int SummaryLength { get; set; }
        public FilterInfo Filter { get; set; }
        public int Density { get; set; }
        public bool IsOSD { get; set; }

        [XmlIgnore]
        public TimeZoneInfo TimeZoneDiff { get; set; }

        /// <summary>
        /// XmlSerializer는 TimeZoneInfo를 직접 저장하지 못하므로, TimeZoneDiff는 TimeZoneInfo의 serialized string으로 저장된다.
        /// </summary>
        [XmlElement("TimeZoneDiff")]
        public string TimeZoneDiffString
        {
            get { return TimeZoneDiff == null ? null : TimeZoneDiff.ToSerializedString(); }
            // A null or empty value maps to null in both directions, so a session with no time
            // zone saves and loads without error.
            set { TimeZoneDiff = string.IsNullOrEmpty(value) ? null : TimeZoneInfo.FromSerializedString(value); }
        }

        public SessionInfo()
        {
            // Filling the list and Filter here means a new or freshly deserialized SessionInfo
            // never has them null.
            ChunkTimeInfoList = new List<TimeSection>();
            Filter = new FilterInfo();
        }
    }
}
