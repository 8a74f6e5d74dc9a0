/*
 * Lists fifty-seven identifiers for range edit visuals: border and display templates, date-time
 * and numeric panels, and their scrollers, selectors, thumbs and interval viewers, mostly as Style
 * and Template pairs. Members take implicit values in declaration order, from BorderTemplate = 0
 * to NumericPanelScrollerTemplate = 56.
 */
namespace DevExpress.Xpf.Editors.Themes {
    public enum RangeEditThemeKeys {
        /// <summary>
        /// Values depend on position, so inserting a member here shifts every later value by one,
        /// and any stored or serialized numeric key would then refer to a different entry.
        /// </summary>
        BorderTemplate,
        EmptyBorderTemplate,
        Template,
        DisplayTemplate,
        DateTimePanelStyle,
        DateTimePanelTemplate,
        NumericPanelStyle,
        NumericPanelTemplate,
        /// <summary>
        /// The RangeEdit-prefixed members from here to RangeEditScrollerPanelRightSideTemplate
        /// cover the selector, the visible interval viewer and the horizontal scroller, whose
        /// thumbs come in Left, Center and Right forms.
        /// </summary>
        RangeEditSelectorControlTemplate,
        RangeEditVisibleIntervalViewerTemplate,
        RangeEditVisibleIntervalViewerLeftPanelTemplate,
        RangeEditVisibleIntervalViewerCenterPanelTemplate,
        RangeEditVisibleIntervalViewerRightPanelTemplate,
        RangeEditScrollerPanelHorizontalStyle,
        RangeEditScrollerPanelHorizontalTemplate,
        RangeEditScrollerHorizontalBackgroundStyle,
        RangeEditScrollerHorizontalBackgroundTemplate,
        RangeEditScrollerPanelLeftSideStyle,
        RangeEditScrollerPanelLeftSideTemplate,
        RangeEditScrollerScrollableCenterHorizontalThumbStyle,
        RangeEditScrollerScrollableCenterHorizontalThumbTemplate,
        RangeEditScrollerScrollableLeftHorizontalThumbStyle,
        RangeEditScrollerScrollableLeftHorizontalThumbTemplate,
        RangeEditScrollerScrollableRightHorizontalThumbStyle,
        RangeEditScrollerScrollableRightHorizontalThumbTemplate,
        RangeEditScrollerPanelRightSideStyle,
        RangeEditScrollerPanelRightSideTemplate,
        DateTimePanelScrollerStyle,
        DateTimePanelScrollerTemplate,
        DateTimePanelScrollerTrackBarStyle,
        DateTimePanelScrollerTrackBarTemplate,
        DateTimePanelIntervalViewerLeftTemplate,
        DateTimePanelIntervalViewerCenterTemplate,
        DateTimePanelIntervalViewerRightTemplate,
        DateTimePanelSelectorStyle,
        DateTimePanelSelectorTemplate,
        PanelSelectorTrackBarStyle,
        PanelSelectorTrackBarTemplate,
        PanelSelectorLeftHorizontalThumbStyle,
        PanelSelectorLeftHorizontalThumbTemplate,
        PanelSelectorRightHorizontalThumbStyle,
        PanelSelectorRightHorizontalThumbTemplate,
        PanelSelectorCenterHorizontalThumbStyle,
        DateTimePanelSelectorCenterHorizontalThumbTemplate,
        DateTimePanelSelectorIntervalViewerLeftTemplate,
        DateTimePanelSelectorIntervalViewerRightTemplate,
        DateTimePanelSelectorIntervalViewerCenterTemplate,
        /// <summary>
        /// Group and item interval entries exist for both panel kinds; the numeric ones have a
        /// Style next to each Template, while the date-time ones have only a Template.
        /// </summary>
        DateTimePanelGroupIntervalItemTemplate,
        DateTimePanelItemIntervalItemTemplate,
        NumericPanelItemIntervalItemStyle,
        NumericPanelItemIntervalItemTemplate,
        NumericPanelGroupIntervalItemStyle,
        NumericPanelGroupIntervalItemTemplate,
        NumericPanelSelectorStyle,
        NumericPanelSelectorTemplate,
        NumericPanelScrollerStyle,
        NumericPanelScrollerTemplate
    }
}
