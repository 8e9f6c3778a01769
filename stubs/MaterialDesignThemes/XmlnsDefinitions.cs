// Stand-in for MaterialDesignThemes (Material Design in XAML), which no package registry here serves:
// maps its XAML namespace onto the stand-in controls so the POS views' "materialDesign:" prefix resolves.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
