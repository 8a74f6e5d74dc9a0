/*
 * Declares preloading flags, where All is Editors | Grid = 0b11 = 3, and an interface that exposes
 * an assembly full name and a sequence of FrameworkElement controls.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace DevExpress.Xpf.Core {
    [Flags]
    public enum ProductPreloading {
        Bars = 0b_0000,
        Editors = 0b_0001,
        Grid = 0b_0010,
        All = Editors | Grid,
    }

    public interface IProductPreloadingItem {
        string AssemblyFullName { get; }
        IEnumerable<FrameworkElement> Controls { get; }
    }
}
