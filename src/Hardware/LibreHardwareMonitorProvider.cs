// TEMPORARY (lead): replaced by the lhm branch.
namespace BrileBex.Hardware;
public sealed class LibreHardwareMonitorProvider : IHardwareProvider
{
    public bool IsSimulated => false;
    public string Warning => "";
    public SystemSpecs GetSpecs() => throw new NotImplementedException();
    public IReadOnlyList<SensorGroup> ReadSensors() => throw new NotImplementedException();
    public void Dispose() { }
}
