/*
 * Declares the verdict, heat-level and stress-stage values used by the certificate view models.
 */
namespace BrileBex.ViewModels;

public enum CertificateVerdict
{
    Passed,
    PassedHot,
    Failed,
}

public enum HeatStatus
{
    None,
    Normal,
    Warm,
    Hot,
}

public enum StressStage
{
    Setup,
    Gpu,
    System,
    Done,
    Failed,
}
