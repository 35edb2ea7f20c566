using System.Collections.ObjectModel;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>
    /// Edit list of the customisable dyes. AcceptChanges writes the list into the dye collection
    /// and, when that collection is the program's dye setting, saves the setting.
    /// </summary>
    public class CustomizeDyeColumnViewModel : ViewModelBase
    {
        private readonly DyeCollection dyes;

        public CustomizeDyeColumnViewModel(DyeCollection dyes)
        {
            this.dyes = dyes;
            Columns = new ObservableCollection<DyeColumnViewModel>(dyes.Select(d => new DyeColumnViewModel(d.Name, d.Channel)));
        }

        public ObservableCollection<DyeColumnViewModel> Columns { get; }

        /// <summary>Adds a dye with a new name on the first channel.</summary>
        public DyeColumnViewModel AddNew()
        {
            int n = Columns.Count + 1;
            while (Columns.Any(c => c.Name == "Dye" + n)) n++;
            var column = new DyeColumnViewModel("Dye" + n, 1);
            Columns.Add(column);
            return column;
        }

        public bool IsChanged()
        {
            return Columns.Count != dyes.Count
                || Columns.Where((c, i) => c.Name != dyes[i].Name || c.Channel != dyes[i].Channel).Any();
        }

        public void AcceptChanges()
        {
            dyes.Clear();
            dyes.AddRange(Columns.Select(c => new Dye { Name = c.Name, Channel = (byte)c.Channel }));
            if (ReferenceEquals(dyes, DyeHelper.UsedDyes))
                DyeHelper.Save();
        }
    }

    /// <summary>One dye of the edit list.</summary>
    public class DyeColumnViewModel : ViewModelBase
    {
        private string name;
        private int channel;

        /// <summary>Channel as an int: the window's channel picker keys are ints.</summary>
        public DyeColumnViewModel(string name, int channel)
        {
            this.name = name;
            this.channel = channel;
        }

        public string Name
        {
            get { return name; }
            set { Set(ref name, value); }
        }

        public int Channel
        {
            get { return channel; }
            set { Set(ref channel, value); }
        }
    }
}
