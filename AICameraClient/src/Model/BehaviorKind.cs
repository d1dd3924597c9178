/*
 * Lists camera behaviors such as heater, wiper, auto tracking, focus, metadata sharing and
 * temperature overlay, with UnDefined as the default zero value, plus an interface carrying one of
 * them.
 */
namespace AICameraClient.Model
{
    public enum BehaviorKind
    {
        UnDefined,
        HeaterOn,
        HeaterOff,
        WiperOn,
        SpinningDryOn,
        AutoTrackingOn,
        AutoTrackingOff,
        SimpleFocus,
        MetadataShareOn,
        MetadataShareOff,
        TemperatureOverlayOn,
        TemperatureOverlayOff,
    }

    public interface IBehaviorCategory
    {
        BehaviorKind BehaviorKind { get; set; }
    }

}
