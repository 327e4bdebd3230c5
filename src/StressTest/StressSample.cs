/*
 * One point of the stress test's temperature log: seconds since the test started, the CPU and GPU
 * temperatures and loads read at that moment, each null when it could not be read.
 */
namespace BrileBex.StressTest;

public sealed record StressSample(double Seconds, double? CpuTemp, double? GpuTemp, double? CpuLoad, double? GpuLoad);
