/*
 * Enumerations for document modes, curve colouring choices and instrument connection states.
 */
namespace PellaRa.BridaRa.View.Models.Enums
{
    public enum PcrDocumentType
    {
        /// <summary>
        /// The first member has value 0, the value an unset field of this type holds.
        /// </summary>
        无效模式,
        定量模式,
        学术定量模式,
        SNP模式,
        HRM模式,
        Android模式,
        多重模式,
        StudyWindow,
        Home
    }

    /// <summary>How curves are coloured; several spellings name the same choice.</summary>
    public enum GraphColorDisplayType
    {
        Target,
        /// <summary>
        /// Aliases share the underlying value, so ByTarget == Target holds.
        /// </summary>
        ByTarget = Target,
        BY_ASSAY = Target,
        FR_Dye,
        WellColor = FR_Dye,
        ByWell = FR_Dye,
        Sample,
        Genotyping
    }

    public enum InstrumentStatus
    {
        Disconnect,
        Connected,
        Running
    }
}
