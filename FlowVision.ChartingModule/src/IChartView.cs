namespace FlowVision.ChartingModule
{
    /// <summary>
    /// The live chart window, as its presenter sees it.
    /// </summary>
    public interface IChartView
    {
    }
}
