using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
   /// <summary>
   /// Interaction logic for AddCompetitorView.xaml
   /// </summary>
   public partial class AddCompetitorView : UserControl
   {
      public AddCompetitorView()
      {
         // Creates the named XAML elements; Caliburn.Micro conventions match names to view-model
         // members.
         InitializeComponent();
      }
   }
}
