/*
 * Keeps an ordered list of inclusive group-index ranges and finds the range that contains a given
 * index. Add appends without merging or checking for overlap. Get scans in insertion order, so
 * when ranges overlap the first one added wins. The ranges can also be enumerated in that order.
 */
namespace DevExpress.Xpf.Editors.Internal
{
    using System.Collections;
    using System.Collections.Generic;

    public class TimeSpanMaskHiddenGroupCollection : IEnumerable<TimeSpanMaskHiddenGroup>
    {
        readonly List<TimeSpanMaskHiddenGroup> groupList;
        public TimeSpanMaskHiddenGroupCollection()
        {
            groupList = new List<TimeSpanMaskHiddenGroup>();
        }

        public void Add(int startIndex, int endIndex)
        {
            groupList.Add(new TimeSpanMaskHiddenGroup { StartGroupIndex = startIndex, EndGroupIndex = endIndex });
        }

        public bool Get(int index, out int startIndex, out int endIndex)
        {
            // Both outputs stay -1 when no range matches, so callers must check the returned flag
            // before using them.
            startIndex = -1;
            endIndex = -1;

            foreach (TimeSpanMaskHiddenGroup item in groupList)
            {
                // Both bounds are inclusive, so a range added as (2, 4) matches indexes 2, 3 and
                // 4.
                if (item.StartGroupIndex <= index && item.EndGroupIndex >= index)
                {
                    startIndex = item.StartGroupIndex;
                    endIndex = item.EndGroupIndex;
                    return true;
                }
            }
            return false;
        }
        #region Enumerators
        IEnumerator<TimeSpanMaskHiddenGroup> IEnumerable<TimeSpanMaskHiddenGroup>.GetEnumerator()
        {
            return groupList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<TimeSpanMaskHiddenGroup>)this).GetEnumerator();
        }
        #endregion Enumerators
    }
}
