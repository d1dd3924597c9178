using System.Windows;

// The default styles of CustomWindow and OnOffToggleButton are in this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
