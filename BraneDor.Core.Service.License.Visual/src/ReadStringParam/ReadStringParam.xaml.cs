using System.ComponentModel;
using System.Windows;

namespace BraneDor.Core.Service.License.Visual.ReadStringParam
{
	/// <summary>
	///  Окно ввода одной строки (код активации, адрес электронной почты)
	/// </summary>
	internal partial class ReadStringParam : Window
	{
		public ReadStringParam()
		{
			InitializeComponent();
		}

		private void Ok_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}

	/// <summary>
	/// The prompt shown above the field and the text entered in it.
	/// </summary>
	public class ReadStringParamModel : INotifyPropertyChanged
	{
		private string _labelValue;
		private string _stringValue;

		public event PropertyChangedEventHandler PropertyChanged;

		public string LabelValue
		{
			get { return _labelValue; }
			set { _labelValue = value; OnPropertyChanged("LabelValue"); }
		}

		public string StringValue
		{
			get { return _stringValue; }
			set { _stringValue = value; OnPropertyChanged("StringValue"); }
		}

		private void OnPropertyChanged(string name)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(name));
		}
	}
}
