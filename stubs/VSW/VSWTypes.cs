// Stand-in for the native video summary engine's wrapper types (namespaces VSL and VSW), which can't
// be had here. Only the types that src/ uses.
using VSM;

namespace VSL
{
    // The native engine's own namespace, imported by src/VSMInterface.cs; the stand-in puts nothing in it.
}

namespace VSW
{
    /// <summary>
    /// An engine result: one of the codes of VSM.ResultCode.
    /// </summary>
    public struct VSWResultCode
    {
        private readonly ResultCode code;

        public VSWResultCode(ResultCode code)
        {
            this.code = code;
        }

        public static implicit operator ResultCode(VSWResultCode result)
        {
            return result.code;
        }

        public static implicit operator VSWResultCode(ResultCode code)
        {
            return new VSWResultCode(code);
        }
    }

    public delegate void ErrorDelegate(VSWResultCode result, string errorMsg);
    public delegate void ProgressDelegate(float progress);
    public delegate void CompleteDelegate();
    public delegate void OutputVideoDelegate(VSWResultCode result, int frameTime, byte[] frameBuffer, int bufferSize, int frameWidth, int frameHeight, string xml);

    public struct VSWMDPoint
    {
        public float x;
        public float y;

        public VSWMDPoint(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct VSWMDPolygon
    {
        public VSShownType appearanceType;
        public int numPoints;
        public VSWMDPoint[] points;
    }

    public struct VSWMDPolyLine
    {
        public VSPassingType passType;
        public int pointsNum;
        public VSWMDPoint[] points;
    }
}
