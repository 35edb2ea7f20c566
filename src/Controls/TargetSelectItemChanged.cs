/*
 * Delegate receiving the target view model whose selection changed.
 */
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public delegate void TargetSelectItemChanged(TargetSelectViewModel changedTarget);
}
