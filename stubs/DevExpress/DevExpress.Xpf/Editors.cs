// Stand-in for DevExpress.Xpf.Editors: CheckEdit, ComboBoxEdit and SpinEdit on the WPF CheckBox, ComboBox and
// TextBox, with EditValue as a dependency property; the edit settings used by grid columns. Only the members the projects call.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    public class CheckEdit : CheckBox
    {
    }

    public class ComboBoxEdit : ComboBox
    {
        public static readonly DependencyProperty EditValueProperty =
            DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(ComboBoxEdit),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ComboBoxEdit)d).OnEditValueChanged()));

        private bool syncing;

        public ComboBoxEdit()
        {
            SelectionChanged += (_, _) =>
            {
                if (syncing)
                    return;
                syncing = true;
                EditValue = SelectedValue ?? (IsEditable ? Text : null);
                syncing = false;
            };
        }

        /// <summary>The selected item's ValueMember value (the item itself without ValueMember).</summary>
        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        public bool IsTextEditable
        {
            get => IsEditable;
            set => IsEditable = value;
        }

        public CharacterCasing CharacterCasing { get; set; }

        public string ValueMember
        {
            get => SelectedValuePath;
            set => SelectedValuePath = value;
        }

        public string DisplayMember
        {
            get => DisplayMemberPath;
            set => DisplayMemberPath = value;
        }

        private void OnEditValueChanged()
        {
            if (syncing)
                return;
            syncing = true;
            SelectedValue = EditValue;
            syncing = false;
        }
    }

    public class SpinEdit : TextBox
    {
        public static readonly DependencyProperty EditValueProperty =
            DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(SpinEdit),
                new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SpinEdit)d).Text = Convert.ToString(e.NewValue, CultureInfo.CurrentCulture)));

        public SpinEdit()
        {
            TextChanged += (_, _) =>
            {
                if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out var value))
                {
                    value = Math.Max(value, MinValue);
                    if (!IsFloatValue)
                        value = decimal.Truncate(value);
                    if (!Equals(EditValue, value) && !(EditValue is int i && i == value))
                        EditValue = value;
                }
            };
        }

        /// <summary>Holds what was set (an int, say) until the user types, then a decimal.</summary>
        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        public bool IsFloatValue { get; set; } = true;

        public decimal MinValue { get; set; } = decimal.MinValue;
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    public enum EditSettingsHorizontalAlignment { Default, Right }

    public class BaseEditSettings : DependencyObject
    {
        public EditSettingsHorizontalAlignment HorizontalContentAlignment { get; set; }
    }

    public class TextEditSettings : BaseEditSettings
    {
        public string DisplayFormat { get; set; }
    }

    public class ComboBoxEditSettings : BaseEditSettings
    {
        public System.Collections.IEnumerable ItemsSource { get; set; }
        public bool AutoComplete { get; set; }
        public bool ImmediatePopup { get; set; }
        public bool IsCaseSensitiveSearch { get; set; } = true;
    }
}

namespace DevExpress.Xpf.Editors.Themes
{
    /// <summary>Resource keys of the editor themes; the stand-in has no themes.</summary>
    public static class EditorThemeKeys
    {
    }
}
