/*
 * Lists command kinds in blank-line groups: grabbing, display, zoom, saving, rotation, grid and
 * brightness, recording, layout reset and polarization views.
 */
namespace UI.Core.Events
{
    public enum CommandType
    {
        ContinuousGrab,
        SoftwareGrab,
        GrabStop,

        NoDisplay,

        ZoomIn,
        ZoomOut,
        ZoomFit,
        ZoomOrigin,

        DisplaySave,
        ReceiveSave,

        LeftRotate,
        RightRotate,

        GridControl,
        BrightnessControl,

        RecordStart,
        RecordStop,

        LayoutReset,

        PolarizationStop,
        PolarizationDegree,
        PolarizationIntensity,
        PolarizationAop,
        PolarizationAopPseudo,
        PolarizationDolp,
        PolarizationRemoveReflection,
        PolarizationDirectionOfPolarization,
    }
}
