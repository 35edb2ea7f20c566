/*
 * Computes the sort descriptions for a data grid column click so that ordinary columns cycle
 * through ascending, descending and unsorted, while one default column only toggles between two
 * directions. Callers pass the clicked member name to GetSortDescriptions and apply the returned
 * list in order. Per-column state lives in the instance, so one helper should serve one grid for
 * the cycles to line up. The default description follows any other column's sort as a tie-breaker,
 * and an optional second description is appended last.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI
{
    /// <summary>
    /// Demo:http://stackoverflow.com/questions/3354569/wpf-datagrid-column-sorts-by-asc-then-desc-then-normal-twice
    /// </summary>
    public class DataGridThreeStatusSortHelper
    {
        /// <summary>
        /// Without a second description, SecondSortDescription stays at its default with a null
        /// PropertyName, so addSecondSortDescription adds nothing.
        /// </summary>
        public DataGridThreeStatusSortHelper(SortDescription defSortDescription)
        {
            DefaultSortDescription = defSortDescription;
        }

        public DataGridThreeStatusSortHelper(SortDescription defSortDescription, SortDescription secSortDescription)
        {
            DefaultSortDescription = defSortDescription;
            SecondSortDescription = secSortDescription;
        }

        public SortDescription DefaultSortDescription { get; set; }
        public SortDescription SecondSortDescription { get; set; }


        /// <summary>
        /// Remembers, per member name, the direction last handed out; null marks the column's
        /// unsorted phase.
        /// </summary>
        Dictionary<string, ListSortDirection?> sortDic = new Dictionary<string, ListSortDirection?>();

        

        /// <summary>
        /// Starts at Descending so the first click on the default column yields Ascending.
        /// </summary>
        ListSortDirection lastDefalutSortDirection = ListSortDirection.Descending;
        /// <summary>
        /// Gets the sort descriptions.
        /// </summary>
        public List<SortDescription> GetSortDescriptions(string sortMember)
        {
            List<SortDescription> result = new List<SortDescription>();

            //进行默认排序处理
            if (sortMember == DefaultSortDescription.PropertyName)
            {
                //如果上次排序是升序，本次排序输入降序
                if (lastDefalutSortDirection == ListSortDirection.Descending)
                {
                    lastDefalutSortDirection = ListSortDirection.Ascending;
                }
                else
                {
                    lastDefalutSortDirection = ListSortDirection.Descending;
                }
                // The default column bypasses sortDic and only flips, and its entry uses the
                // toggled direction rather than DefaultSortDescription.Direction.
                result.Add(new SortDescription(DefaultSortDescription.PropertyName, lastDefalutSortDirection));

                addSecondSortDescription(result);

                return result;
            }



            //非默认字段排序
            ListSortDirection? direction = getNextListSortDirection(sortMember);

            SortDescriptionCollection col=new SortDescriptionCollection();


            // On the unsorted phase, the default description is returned exactly as given at
            // construction, and lastDefalutSortDirection is left unchanged.
            if (!direction.HasValue)
            {
                result.Add(DefaultSortDescription);
                addSecondSortDescription(result);

                return result;
            }
            // Example: clicking "Name" three times returns Name ascending plus the default, then
            // Name descending plus the default, then the default alone; a fourth click starts
            // again at ascending.
            result.Add(new SortDescription(sortMember, direction.Value));

            result.Add(DefaultSortDescription);

            addSecondSortDescription(result);

            return result;
        }

        /// <summary>
        /// Skips the second description when its PropertyName is null or empty, which is the case
        /// after the one-argument constructor.
        /// </summary>
        private void addSecondSortDescription(List<SortDescription> list)
        {
            SortDescription sd = SecondSortDescription;
            if(string.IsNullOrEmpty(sd.PropertyName)) return;

            list.Add(sd);
        }

        /// <summary>
        /// Moves the member through the cycle unseen or null, then Ascending, then Descending, then
        /// null, and stores the new value before returning it.
        /// </summary>
        private ListSortDirection? getNextListSortDirection(string sortMember)
        {
            if (sortDic.ContainsKey(sortMember))
            {
                ListSortDirection? inputValue = sortDic[sortMember];
                if (!inputValue.HasValue)
                {
                    sortDic[sortMember] = ListSortDirection.Ascending;
                    return ListSortDirection.Ascending;
                }
                else
                {
                    if (inputValue.Value == ListSortDirection.Ascending)
                    {
                        sortDic[sortMember] = ListSortDirection.Descending;
                        return ListSortDirection.Descending;
                    }
                    else
                    {
                        sortDic[sortMember] = null;
                        return null;

                    }
                }

            }
            else
            {
                sortDic.Add(sortMember, ListSortDirection.Ascending);
                return ListSortDirection.Ascending;
            }


        }


    }
}
