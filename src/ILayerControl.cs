/*
 * Contract for a control that exposes a layer name.
 */
namespace PellaRa.BridaRa.View.UI
{
    public interface ILayerControl
    {
        string LayerName { get; }
    }
}
