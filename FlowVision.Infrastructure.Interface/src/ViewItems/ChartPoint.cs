namespace FlowVision.Infrastructure.Interface.ViewItems
{
    /// <summary>
    /// One new reading of a series, as text in the current culture.
    /// </summary>
    public class ChartPoint
    {
        public string YValue { get; set; }
    }
}
