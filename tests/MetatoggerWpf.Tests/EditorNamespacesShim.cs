namespace DevExpress.Xpf.Editors
{
	// TagEditorHint.cs names the DevExpress editor namespaces (WPF, which cannot load here) without using them.
	internal static class EditorsShim;
}

namespace DevExpress.Xpf.Editors.Themes
{
	internal static class ThemesShim;
}
