namespace PellaRa.BridaRa.Models
{
    public partial class Experiment
    {
        /// <summary>Settings until the run starts; set by the run on the instrument.</summary>
        public RunStatus RunState { get; set; }
    }
}
