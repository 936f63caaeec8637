using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event {
	public class CompetitorView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
		internal System.Windows.Controls.TextBlock ClassName;
		internal System.Windows.Controls.TextBlock Number;
		internal System.Windows.Controls.TextBlock Name;
		internal System.Windows.Controls.Button EditCompetitor;
		internal System.Windows.Controls.Border EditPanel;
		internal ObriNo.Scanning.Wpf.Controls.IconButton SaveChanges;
		internal ObriNo.Scanning.Wpf.Controls.IconButton CancelChanges;
		internal System.Windows.Controls.TextBlock LicenceNumber;
		internal ObriNo.Scanning.Wpf.Controls.IconButton PrintToPdf;
		internal ObriNo.Scanning.Wpf.Controls.IconButton Print;
		internal System.Windows.Controls.TextBox TyreBarcode;
		internal System.Windows.Controls.ComboBox TyreLocations;
		internal ObriNo.Scanning.Wpf.Controls.IconButton RegisterTyre;
		internal System.Windows.Controls.ListView Tyres;
		internal System.Windows.Controls.Grid ConfirmDeleteOverlay;
		private bool _contentLoaded;
		public CompetitorView() {
			this.InitializeComponent();
		}
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent() {
			if (this._contentLoaded) {
				return;
			}
			this._contentLoaded = true;
			System.Uri resourceLocator = new System.Uri("/ObriNo.Scanning.Wpf;component/ui/modules/main/event/competitorview.xaml", System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
			return System.Delegate.CreateDelegate(delegateType, this, handler);
		}
		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
			switch (connectionId) {
				case 1:
					this.ClassName = (System.Windows.Controls.TextBlock)target;
					return;
				case 2:
					this.Number = (System.Windows.Controls.TextBlock)target;
					return;
				case 3:
					this.Name = (System.Windows.Controls.TextBlock)target;
					return;
				case 4:
					this.EditCompetitor = (System.Windows.Controls.Button)target;
					return;
				case 5:
					this.EditPanel = (System.Windows.Controls.Border)target;
					return;
				case 6:
					this.SaveChanges = (ObriNo.Scanning.Wpf.Controls.IconButton)target;
					return;
				case 7:
					this.CancelChanges = (ObriNo.Scanning.Wpf.Controls.IconButton)target;
					return;
				case 8:
					this.LicenceNumber = (System.Windows.Controls.TextBlock)target;
					return;
				case 9:
					this.PrintToPdf = (ObriNo.Scanning.Wpf.Controls.IconButton)target;
					return;
				case 10:
					this.Print = (ObriNo.Scanning.Wpf.Controls.IconButton)target;
					return;
				case 11:
					this.TyreBarcode = (System.Windows.Controls.TextBox)target;
					return;
				case 12:
					this.TyreLocations = (System.Windows.Controls.ComboBox)target;
					return;
				case 13:
					this.RegisterTyre = (ObriNo.Scanning.Wpf.Controls.IconButton)target;
					return;
				case 14:
					this.Tyres = (System.Windows.Controls.ListView)target;
					return;
				case 15:
					this.ConfirmDeleteOverlay = (System.Windows.Controls.Grid)target;
					return;
				default:
					this._contentLoaded = true;
					return;
			}
		}
	}
}
