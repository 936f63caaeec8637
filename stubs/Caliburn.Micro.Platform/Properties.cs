// Stand-in for Caliburn.Micro's WPF platform assembly (not served here): the XAML namespace that views use for
// cal:View.Model and cal:Message.Attach.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: XmlnsPrefix("http://www.caliburnproject.org", "cal")]
