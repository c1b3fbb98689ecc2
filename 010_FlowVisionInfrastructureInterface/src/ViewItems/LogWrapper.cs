namespace FlowVision.Infrastructure.Interface.ViewItems
{
    public class LogWrapper
    {
    }
}
