namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>Marker of the home page control.</summary>
    public interface IHomePage { }

    /// <summary>The page that hosts a document's sub-pages.</summary>
    public interface IPcrMainPage
    {
        PcrDocument BaseDocument { get; }
        void StartBusy(string message);
        void StopBusy();
    }

    /// <summary>A sub-page shown by the main page.</summary>
    public interface IPcrSubPage
    {
        IPcrMainPage MainPage { get; set; }
        object Data_Context { get; set; }
        void PageNavigated();
        bool RequireNavigateIn();
        bool RequireNavigateOut();
        void Reload();
    }
}
