/*
 * Declares eleven Style-typed attached properties, each with a static getter and setter, so any
 * DependencyObject can carry a separate arrow layout panel style for each bar context, such as
 * main menu, status bar or ribbon page group. Each property is registered once, when the class is
 * first used, through DependencyPropertyManager, with metadata that has no change callback, so
 * storing a value runs no code in this file. The class holds no instance state, and callers choose
 * which of the eleven values to read. A handler delegate taking a sender and
 * LayoutUpgradingEventArgs is declared alongside.
 */
using System.Windows;
using DevExpress.Xpf.Utils;

namespace DevExpress.Xpf.Bars
{
    /// <summary>
    /// Handler signature for an event that carries LayoutUpgradingEventArgs; nothing in this file
    /// raises or subscribes to such an event.
    /// </summary>
    public delegate void LayoutUpgradingEventHandler(object sender, LayoutUpgradingEventArgs args);

    /// <summary>
    /// Derives from DependencyObject but exposes only static members, so an instance adds nothing;
    /// the attached values live on whatever target is passed to the accessors.
    /// </summary>
    public class BarSplitButtonItemLinkControlTemplateProvider : DependencyObject
    {
        #region ArrowLayoutPanelStyleInBar

        /// <summary>
        /// Registered under the name ArrowLayoutPanelStyleInBar with this class as owner; that name
        /// must match the GetX and SetX accessor pair so XAML can resolve it as
        /// BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInBar. The metadata
        /// passes a null callback, so a change only stores the value and triggers no notification
        /// here.
        /// </summary>
        public static readonly DependencyProperty ArrowLayoutPanelStyleInBarProperty = DependencyPropertyManager.RegisterAttached("ArrowLayoutPanelStyleInBar", typeof(Style), typeof(BarSplitButtonItemLinkControlTemplateProvider), new UIPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Reads the value from target and casts it to Style; the metadata supplies no default, so
        /// an unset property yields null, and a null target throws because it is dereferenced
        /// directly.
        /// </summary>
        public static Style GetArrowLayoutPanelStyleInBar(DependencyObject target)
        {
            return (Style)target.GetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInBarProperty);
        }
        /// <summary>
        /// Stores value as a local value on target; passing null keeps a local entry that holds
        /// null rather than clearing it, so the getter returns null just as it does when the
        /// property is unset.
        /// </summary>
        public static void SetArrowLayoutPanelStyleInBar(DependencyObject target, Style value)
        {
            target.SetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInBarProperty, value);
        }

        #endregion
        #region ArrowLayoutPanelStyleInMainMenu

        /// <summary>
        /// Kept apart from the plain menu property below: setting this value on a target leaves
        /// ArrowLayoutPanelStyleInMenu untouched, and the reverse is also true.
        /// </summary>
        public static readonly DependencyProperty ArrowLayoutPanelStyleInMainMenuProperty = DependencyPropertyManager.RegisterAttached("ArrowLayoutPanelStyleInMainMenu", typeof(Style), typeof(BarSplitButtonItemLinkControlTemplateProvider), new UIPropertyMetadata((PropertyChangedCallback)null));

        public static Style GetArrowLayoutPanelStyleInMainMenu(DependencyObject target)
        {
            return (Style)target.GetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInMainMenuProperty);
        }
        public static void SetArrowLayoutPanelStyleInMainMenu(DependencyObject target, Style value)
        {
            target.SetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInMainMenuProperty, value);
        }

        #endregion
        #region ArrowLayoutPanelStyleInStatusBar

        /// <summary>
        /// Status bar variant; the ribbon status bar has its own Left and Right properties further
        /// down, and neither falls back to this one in the code here.
        /// </summary>
        public static readonly DependencyProperty ArrowLayoutPanelStyleInStatusBarProperty = DependencyPropertyManager.RegisterAttached("ArrowLayoutPanelStyleInStatusBar", typeof(Style), typeof(BarSplitButtonItemLinkControlTemplateProvider), new UIPropertyMetadata((PropertyChangedCallback)null));

        public static Style GetArrowLayoutPanelStyleInStatusBar(DependencyObject target)
        {
            return (Style)target.GetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInStatusBarProperty);
        }
        public static void SetArrowLayoutPanelStyleInStatusBar(DependencyObject target, Style value)
        {
            target.SetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInStatusBarProperty, value);
        }

        #endregion
        #region ArrowLayoutPanelStyleInMenu

        /// <summary>
        /// Menu variant, registered with the same Style type and empty callback as the others, so
        /// the registered name is the only difference among the eleven.
        /// </summary>
        public static readonly DependencyProperty ArrowLayoutPanelStyleInMenuProperty = DependencyPropertyManager.RegisterAttached("ArrowLayoutPanelStyleInMenu", typeof(Style), typeof(BarSplitButtonItemLinkControlTemplateProvider), new UIPropertyMetadata((PropertyChangedCallback)null));

        public static Style GetArrowLayoutPanelStyleInMenu(DependencyObject target)
        {
            return (Style)target.GetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInMenuProperty);
        }
        public static void SetArrowLayoutPanelStyleInMenu(DependencyObject target, Style value)
        {
            target.SetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInMenuProperty, value);
        }

        #endregion
        #region ArrowLayoutPanelStyleInRibbonPageGroup

        /// <summary>
        /// Ribbon page group variant; like each field here, it is initialized in declaration order
        /// during type initialization, before any accessor can run.
        /// </summary>
        public static readonly DependencyProperty ArrowLayoutPanelStyleInRibbonPageGroupProperty = DependencyPropertyManager.RegisterAttached("ArrowLayoutPanelStyleInRibbonPageGroup", typeof(Style), typeof(BarSplitButtonItemLinkControlTemplateProvider), new UIPropertyMetadata((PropertyChangedCallback)null));

        public static Style GetArrowLayoutPanelStyleInRibbonPageGroup(DependencyObject target)
        {
            return (Style)target.GetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInRibbonPageGroupProperty);
        }
        public static void SetArrowLayoutPanelStyleInRibbonPageGroup(DependencyObject target, Style value)
        {
            target.SetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInRibbonPageGroupProperty, value);
        }

        #endregion
        #region ArrowLayoutPanelStyleInButtonGroup

        /// <summary>
        /// Button group variant; a value written by SetArrowLayoutPanelStyleInButtonGroup is read
        /// back only by the matching getter, never by the getter of another context.
        /// </summary>
        public static readonly DependencyProperty ArrowLayoutPanelStyleInButtonGroupProperty = DependencyPropertyManager.RegisterAttached("ArrowLayoutPanelStyleInButtonGroup", typeof(Style), typeof(BarSplitButtonItemLinkControlTemplateProvider), new UIPropertyMetadata((PropertyChangedCallback)null));

        public static Style GetArrowLayoutPanelStyleInButtonGroup(DependencyObject target)
        {
            return (Style)target.GetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInButtonGroupProperty);
        }
        public static void SetArrowLayoutPanelStyleInButtonGroup(DependencyObject target, Style value)
        {
            target.SetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInButtonGroupProperty, value);
        }

        #endregion
        #region ArrowLayoutPanelStyleInQuickAccessToolbar

        /// <summary>
        /// Quick access toolbar variant; its footer counterpart below is a distinct property, so
        /// styling one does not style the other.
        /// </summary>
        public static readonly DependencyProperty ArrowLayoutPanelStyleInQuickAccessToolbarProperty = DependencyPropertyManager.RegisterAttached("ArrowLayoutPanelStyleInQuickAccessToolbar", typeof(Style), typeof(BarSplitButtonItemLinkControlTemplateProvider), new UIPropertyMetadata((PropertyChangedCallback)null));

        public static Style GetArrowLayoutPanelStyleInQuickAccessToolbar(DependencyObject target)
        {
            return (Style)target.GetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInQuickAccessToolbarProperty);
        }
        public static void SetArrowLayoutPanelStyleInQuickAccessToolbar(DependencyObject target, Style value)
        {
            target.SetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInQuickAccessToolbarProperty, value);
        }

        #endregion
        #region ArrowLayoutPanelStyleInQuickAccessToolbarFooter

        /// <summary>
        /// Footer variant of the quick access toolbar; the registered string equals the field name
        /// without the Property suffix, a convention every registration in this class follows.
        /// </summary>
        public static readonly DependencyProperty ArrowLayoutPanelStyleInQuickAccessToolbarFooterProperty = DependencyPropertyManager.RegisterAttached("ArrowLayoutPanelStyleInQuickAccessToolbarFooter", typeof(Style), typeof(BarSplitButtonItemLinkControlTemplateProvider), new UIPropertyMetadata((PropertyChangedCallback)null));

        public static Style GetArrowLayoutPanelStyleInQuickAccessToolbarFooter(DependencyObject target)
        {
            return (Style)target.GetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInQuickAccessToolbarFooterProperty);
        }
        public static void SetArrowLayoutPanelStyleInQuickAccessToolbarFooter(DependencyObject target, Style value)
        {
            target.SetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInQuickAccessToolbarFooterProperty, value);
        }

        #endregion
        #region ArrowLayoutPanelStyleInRibbonPageHeader

        /// <summary>
        /// Ribbon page header variant; a value set through its setter is a local value, so under
        /// normal dependency property precedence it outranks style setters and the null default.
        /// </summary>
        public static readonly DependencyProperty ArrowLayoutPanelStyleInRibbonPageHeaderProperty = DependencyPropertyManager.RegisterAttached("ArrowLayoutPanelStyleInRibbonPageHeader", typeof(Style), typeof(BarSplitButtonItemLinkControlTemplateProvider), new UIPropertyMetadata((PropertyChangedCallback)null));

        public static Style GetArrowLayoutPanelStyleInRibbonPageHeader(DependencyObject target)
        {
            return (Style)target.GetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInRibbonPageHeaderProperty);
        }
        public static void SetArrowLayoutPanelStyleInRibbonPageHeader(DependencyObject target, Style value)
        {
            target.SetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInRibbonPageHeaderProperty, value);
        }

        #endregion
        #region ArrowLayoutPanelStyleInRibbonStatusBarLeft

        /// <summary>
        /// Left side of the ribbon status bar; because it is paired with the Right property below,
        /// a target can hold a different value per side, for example one Style on the left and null
        /// on the right.
        /// </summary>
        public static readonly DependencyProperty ArrowLayoutPanelStyleInRibbonStatusBarLeftProperty = DependencyPropertyManager.RegisterAttached("ArrowLayoutPanelStyleInRibbonStatusBarLeft", typeof(Style), typeof(BarSplitButtonItemLinkControlTemplateProvider), new UIPropertyMetadata((PropertyChangedCallback)null));

        public static Style GetArrowLayoutPanelStyleInRibbonStatusBarLeft(DependencyObject target)
        {
            return (Style)target.GetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInRibbonStatusBarLeftProperty);
        }
        public static void SetArrowLayoutPanelStyleInRibbonStatusBarLeft(DependencyObject target, Style value)
        {
            target.SetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInRibbonStatusBarLeftProperty, value);
        }

        #endregion
        #region ArrowLayoutPanelStyleInRibbonStatusBarRight

        /// <summary>
        /// Right side of the ribbon status bar and the last of the eleven registrations; adding a
        /// new context means repeating this field together with a getter and a setter whose names
        /// match.
        /// </summary>
        public static readonly DependencyProperty ArrowLayoutPanelStyleInRibbonStatusBarRightProperty = DependencyPropertyManager.RegisterAttached("ArrowLayoutPanelStyleInRibbonStatusBarRight", typeof(Style), typeof(BarSplitButtonItemLinkControlTemplateProvider), new UIPropertyMetadata((PropertyChangedCallback)null));

        public static Style GetArrowLayoutPanelStyleInRibbonStatusBarRight(DependencyObject target)
        {
            return (Style)target.GetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInRibbonStatusBarRightProperty);
        }
        public static void SetArrowLayoutPanelStyleInRibbonStatusBarRight(DependencyObject target, Style value)
        {
            target.SetValue(BarSplitButtonItemLinkControlTemplateProvider.ArrowLayoutPanelStyleInRibbonStatusBarRightProperty, value);
        }

        #endregion
    }
}
