using System.Windows;

// Themes/Generic.xaml holds the default template of CustomMargin (its PART_Presenter).
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
