// Stand-in for the MahApps.Metro library (not served here): the XAML namespace that the scanning app's views use
// (xmlns:controls="http://metro.mahapps.com/winfx/xaml/controls"), mapped to this assembly's controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/controls", "controls")]
