using System.Windows;

// DialogWindow and the watermark boxes take their default style from Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
