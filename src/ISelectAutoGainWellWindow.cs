/*
 * Dialog contract carrying an experiment and the name of the selected well.
 */
using System;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI
{
    public interface ISelectAutoGainWellWindow : IMyWindow
    {
        Experiment Exper { get; set; }
        String SelectedWellName { get; set; }
    }
}
