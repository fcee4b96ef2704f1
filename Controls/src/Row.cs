/*
 * A WPF user control whose title, title font weight, content and bottom-line visibility raise
 * change notifications, so bindings in its markup update when they are set. Once loaded, it gives
 * its inner container the parent panel's data context.
 */
namespace Controls {
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;

	public partial class Row : UserControl, INotifyPropertyChanged {
		private string title = "";

		public string Title {
			get { return title; }
			set {
				title = value;
				OnPropertyChanged("Title");
			}
		}

		private FontWeight titlefontWeight;

		public FontWeight TitleFontWeight {
			get { return titlefontWeight; }
			set {
				titlefontWeight = value;
				OnPropertyChanged("TitleFontWeight");
			}
		}

		private object _content = null;

		public object _Content {
			get { return _content; }
			set {
				_content = value;
				OnPropertyChanged("_Content");
			}
		}
		/// <summary>
		/// Starts hidden, so no bottom line shows until a caller sets it.
		/// </summary>
		private Visibility bottomLineVisibility = System.Windows.Visibility.Hidden;

		public Visibility BottomLineVisibility {
			get { return bottomLineVisibility; }
			set {
				bottomLineVisibility = value;
				OnPropertyChanged("BottomLineVisibility");
			}
		}
		public Row() {
			InitializeComponent();
			// The cast requires the row to sit directly inside a StackPanel; any other parent
			// throws on load.
			this.Loaded += (s, e) => {
				StackPanel p = (StackPanel)this.Parent;
				container.DataContext = p.DataContext;
			};
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string property) {
			if (this.PropertyChanged != null) {
				this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property));
			}
		}
	}
}
