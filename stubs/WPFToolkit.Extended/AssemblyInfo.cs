// Stand-in for the WPFToolkit.Extended library: theme lookup for its controls' default templates.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
