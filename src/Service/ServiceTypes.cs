using System;

namespace Service
{
    public enum ADSType
    {
    }

    public enum PlacementType
    {
    }

    public enum ADSResult
    {
    }

    public enum RateUsReason
    {
    }

    public enum RateUsResult
    {
    }

    /// <summary>
    /// A date kept as ticks, since the JSON serializer cannot hold a DateTime.
    /// </summary>
    [Serializable]
    public class JsonDateTime
    {
        public long value;
    }
}
