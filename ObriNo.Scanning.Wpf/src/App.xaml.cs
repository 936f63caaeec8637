namespace ObriNo.Scanning.Wpf
{
    /// <summary>
    /// The WPF application; its bootstrapper hooks its start and exit.
    /// </summary>
    public partial class App
    {
        private readonly AppBootstrapper _bootstrapper;

        public App()
        {
            InitializeComponent();
            _bootstrapper = new AppBootstrapper();
        }
    }
}
