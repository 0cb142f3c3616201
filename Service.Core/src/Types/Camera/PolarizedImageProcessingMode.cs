/*
 * Lists polarization processing modes; None, declared last, has ordinal 7 since enums number from
 * zero.
 */
namespace Service.Core.Types.Camera;

public enum PolarizedImageProcessingMode
{
    AopProc,
    AopPseudoProc,
    DolpProc,
    IntensityProc,
    ExtractedReflectionProc,
    RemoveReflectionProc,
    DirectionOfPolarizationProc,
    None
}
