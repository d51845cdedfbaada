using System.Collections.Generic;
using VSW;

namespace VSM
{
    /// <summary>
    /// 세션의 Filter 옵션: 관심 영역(Roi), 제외 영역(Exclusive), 통과 라인(Line).
    /// </summary>
    public class FilterInfo
    {
        public List<VSWMDPolygon> Roi { get; set; }
        public List<VSWMDPolygon> Exclusive { get; set; }
        public List<VSWMDPolyLine> Line { get; set; }

        public FilterInfo()
        {
            Roi = new List<VSWMDPolygon>();
            Exclusive = new List<VSWMDPolygon>();
            Line = new List<VSWMDPolyLine>();
        }
    }
}
