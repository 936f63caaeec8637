namespace ObriNo.Scanning.Wpf.Ui.Shell
{
    /// <summary>
    /// Interaction logic for AppView.
    /// </summary>
    public partial class AppView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppView"/> class.
        /// </summary>
        public AppView()
        {
            // Loads the XAML, whose x:Name elements Caliburn.Micro binds by convention to
            // same-named view-model members.
            InitializeComponent();
        }
    }
}
