/*
 * A window whose Content property reads and writes an inner content element, not the window's own
 * content.
 */
namespace Controls {
	using System.Windows;
	using System.Windows.Controls;

	public partial class xWindow : Window {
		public object Content {
			get { return content.Content; }
			set {
				content.Content = value;
			}
		}

		public xWindow() {
			InitializeComponent();
		}
	}
}
