// TEMPORARY (lead): removed when the lhm branch lands.
namespace LibreHardwareMonitor.Hardware { internal static class TempPlaceholder { } }
