// Stand-in for the DirectShowLib (with DirectShowLib.Dvd), AudioTag, VideoTag and ImageTag assemblies.
// MainForm imports their namespaces but calls nothing in them; one empty internal type per namespace
// lets the imports resolve. Nothing more is stood in for.
namespace DirectShowLib { internal static class NamespaceMarker { } }
namespace DirectShowLib.Dvd { internal static class NamespaceMarker { } }
namespace AudioTag { internal static class NamespaceMarker { } }
namespace VideoTag { internal static class NamespaceMarker { } }
namespace ImageTag { internal static class NamespaceMarker { } }
