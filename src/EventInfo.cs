using System;

namespace VSM
{
    /// <summary>
    /// 서머리 프레임의 한 지점에 있는 이벤트의 시작, 종료, 발생 시간.
    /// </summary>
    public class EventInfo
    {
        public DateTime EventStartTime { get; private set; }
        public DateTime EventEndTime { get; private set; }
        public DateTime EventOccurrenceTime { get; private set; }

        public EventInfo(DateTime eventStartTime, DateTime eventEndTime, DateTime eventOccurrenceTime)
        {
            EventStartTime = eventStartTime;
            EventEndTime = eventEndTime;
            EventOccurrenceTime = eventOccurrenceTime;
        }
    }
}
