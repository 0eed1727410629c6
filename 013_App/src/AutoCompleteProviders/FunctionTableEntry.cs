namespace AutoCompleteProviders
{
	using System.ComponentModel;

	using GalteZa;

	/// <summary>
	/// One point of a user function table: the argument X and its value Fx. An edit raises
	/// PropertyChanged, so the owning table hears of it as a changed item and sorts again.
	/// </summary>
	internal class FunctionTableEntry : IFunctionTableEntry, INotifyPropertyChanged
	{
		private double _x;
		private double _fx;

		public event PropertyChangedEventHandler PropertyChanged;

		public double X
		{
			get { return _x; }
			set
			{
				_x = value;
				OnPropertyChanged( "X" );
			}
		}

		public double Fx
		{
			get { return _fx; }
			set
			{
				_fx = value;
				OnPropertyChanged( "Fx" );
			}
		}

		private void OnPropertyChanged( string propertyName )
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}
	}
}
