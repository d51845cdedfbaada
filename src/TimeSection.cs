using System;

namespace VSM
{
    /// <summary>
    /// 시작 시간과 종료 시간으로 이루어진 시간 구간.
    /// </summary>
    public class TimeSection
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public TimeSection()
        {
        }

        public TimeSection(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }
    }
}
