/*
 * Flag states for a calendar cell, using powers of two from 1 to 64 so that states can be
 * combined. For example, Selected | Today = 8 + 32 = 40. There is no zero member, so a cell with
 * no state has the unnamed value 0.
 */
using DevExpress.Xpf.Editors.Controls;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Internal;
using DevExpress.Xpf.Editors.NavigationStrategies;
using DevExpress.Xpf.Editors.Themes;
using DevExpress.Xpf.Editors.Validation.Native;
using DevExpress.Xpf.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors.DateNavigator.Controls
{
	 [Flags]
	public enum DateNavigatorCalendarCellState
	{
			Focused = 1,
			Holiday = 2,
			Inactive = 4,
			Selected = 8,
			Special = 16,
			Today = 32,
			Disabled = 64,
	}
}
