namespace Alririo.Empowering.ePerformance.PriroNor
{
    /// <summary>
    /// What the memory-check service serves over remoting as "MyRemote".
    /// </summary>
    public interface ServiceRemotingInterface
    {
        float GetAbove80_ratio();
        float GetAbove60_ratio();
        bool GetAutoMemOptState();
        bool GetAutoInformState();
    }

    /// <summary>
    /// Custom command codes that the service's OnCustomCommand takes.
    /// </summary>
    public enum PipeCommand
    {
        START = 230,
        STOP = 231,
        AUTOINFORMSTART = 235,
        AUTOINFORMSTOP = 236
    }
}
