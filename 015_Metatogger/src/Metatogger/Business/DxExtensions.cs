namespace Metatogger.Business
{
    using System.Collections.Generic;
    using System.IO;

    using DevExpress.Xpf.Docking;
    using DevExpress.Xpf.Grid;

    public static class DxExtensions
    {
        /// <summary> Retrieve all expanded top-level group rows in <paramref name="groupRowList" />.</summary>
        /// <param name="gridControl">This </param>
        /// <param name="groupRowList">Output list of top-level group row handles that are expanded.</param>
        public static void GetAllExpandedGroupRowHandle(this GridControl gridControl, IList<int> groupRowList)
        {
            groupRowList.Clear();

            // do not remeber group rows when gridcontrol has no grouping
            if (gridControl.GroupCount == 0)
            {
                return;
            }

            // forget all saved rows if no row is collapsed
            bool collapsedRowFound = false;
            // group rows closer to negative infinity are higher in the hierarchy
            for (int rowHandle = -1; rowHandle > int.MinValue; rowHandle--)
            {
                // stop when there is no more group row
                if (!gridControl.IsValidRowHandle(rowHandle))
                {
                    break;
                }

                // save expanded group row only
                if (gridControl.IsGroupRowHandle(rowHandle))
                {
                    if (gridControl.IsGroupRowExpanded(rowHandle))
                    {
                        groupRowList.Add(rowHandle);
                    }
                    else
                    {
                        collapsedRowFound = true;
                    }
                }
            }

            // remove all rows if all group rows are expanded
            if (!collapsedRowFound)
            {
                groupRowList.Clear();
            }
        }

        /// <summary> Collapse all group rows and expand rows in <paramref name="groupRowList" />. </summary>
        public static void ExpandGroupRows(this GridControl gridControl, IList<int> groupRowList)
        {
            // do not restore when gridcontrol has no grouping or no group row is saved
            if (gridControl.GroupCount == 0 || groupRowList.Count == 0)
            {
                return;
            }

            // collapse all group rows
            gridControl.CollapseAllGroups();

            // expand saved group rows
            foreach (var rowHandle in groupRowList)
            {
                gridControl.ExpandGroupRow(rowHandle);
            }
        }

        /// <summary> Select the direct children (both group and data rows) of <paramref name="groupRowHandle" />. </summary>
        /// <remarks> Group handle must not be <see cref="DataControlBase.InvalidRowHandle"/>, otherwise an exception is thrown. </remarks>
        public static void SelectGroupChildren(this GridControl gridControl, int groupRowHandle)
        {
            gridControl.BeginSelection();
            SelectGroupChildrenCore(gridControl, groupRowHandle);
            gridControl.EndSelection();
        }

        private static void SelectGroupChildrenCore(GridControl gridControl, int groupRowHandle)
        {
            // Only expanded subgroups are descended; collapsed ones are selected as single rows.
            int childCount = gridControl.GetChildRowCount(groupRowHandle);
            for (int i = 0; i < childCount; i++)
            {
                int handle = gridControl.GetChildRowHandle(groupRowHandle, i);

                // recurse instead of selecting group row
                if (gridControl.IsGroupRowHandle(handle) && gridControl.IsGroupRowExpanded(handle))
                {
                    SelectGroupChildrenCore(gridControl, handle);
                }

                // An expanded subgroup row is selected too, after its children.
                gridControl.SelectItem(handle);
            }
        }

        /// <summary> Retrieve all data row handles (<see cref="GridControl.IsDataRow" />) except <see cref="DataControlBase.InvalidRowHandle" />. </summary>
        /// <param name="gridControl">This </param>
        public static List<int> GetDataRowHandles(this GridControl gridControl)
        {
            var handles = new List<int>();
            for (int visibleIndex = 0; visibleIndex < gridControl.VisibleRowCount; visibleIndex++)
            {
                int rowHandle = gridControl.GetRowHandleByVisibleIndex(visibleIndex);
                if (gridControl.IsGroupRowHandle(rowHandle))
                {
                    // add all data rows of the collapsed group row
                    if (!gridControl.IsGroupRowExpanded(rowHandle))
                    {
                        handles.AddRange(GetDataRowHandlesInGroup(gridControl, rowHandle));
                    }
                    continue;
                }

                handles.Add(rowHandle);
            }
            return handles;
        }

        private static List<int> GetDataRowHandlesInGroup(GridControl gridControl, int groupRowHandle)
        {
            var handles = new List<int>();
            for (int cindex = 0; cindex < gridControl.GetChildRowCount(groupRowHandle); cindex++)
            {
                int rowHandle = gridControl.GetChildRowHandle(groupRowHandle, cindex);
                if (gridControl.IsGroupRowHandle(rowHandle))
                {
                    // Recurses into nested groups whatever their expanded state, since this is
                    // reached only under a collapsed ancestor.
                    handles.AddRange(GetDataRowHandlesInGroup(gridControl, rowHandle));
                    continue;
                }

                handles.Add(rowHandle);
            }
            return handles;
        }

        public static string SaveLayoutToString(this DockLayoutManager dockManager)
        {
            using var ms = new MemoryStream();
            dockManager.SaveLayoutToStream(ms);

            // Rewind, since saving leaves the stream at its end and reading would return an empty
            // string.
            ms.Position = 0;
            using var sr = new StreamReader(ms);
            return sr.ReadToEnd();
        }
    }
}
