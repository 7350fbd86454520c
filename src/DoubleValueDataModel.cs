/*
 * Holds one chart number that bound views can edit. Setting Value raises PropertyChanged, and
 * validation accepts any number. BeginEdit takes a snapshot so that CancelEdit can restore Value
 * through the same setter, while EndEdit keeps the edit and drops the snapshot.
 */
using System.ComponentModel;

namespace LorraRex
{
	public class DoubleValueDataModel : IEditableObject, INotifyPropertyChanged, IDataErrorInfo
	{
		double _value = 0;
		#region Public Properties.    
		public double Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Assigning an equal value returns early, so no event fires; NaN never equals
				// itself, so assigning NaN always notifies.
				if (_value == value)
					return;
				_value = value;
				OnPropertyChanged("Value");
			}
		}
		#endregion

		#region IDataErrorInfo.    
		/// <summary>    
		/// Gets the error message for this object.    
		/// </summary>    
		public string Error
		{
			get
			{
				// Value is the only known property and it always passes, so this getter always
				// yields an empty string.
				string error = this["Value"];
				if (!string.IsNullOrEmpty(error))
					return error;
				else
					return string.Empty;

			}
		}
		/// <summary>    /// Gets the error message for the property with  /// given name.  /// </summary>  
		public string this[string columnName]
		{
			get
			{
				// Any other name, for example "Slice", yields "Unknown property Slice!".
				if (columnName == "Value")
				{
					return string.Empty;
				}
				else
					return "Unknown property " + columnName + "!";
			}
		}
		#endregion
		#region IEditableObject.    
		private DoubleValueDataModel backupCopy;
		private bool inEdit;
		/// <summary>    
		/// Begins an edit on an object.    
		/// </summary>    
		public void BeginEdit()
		{
			// A nested BeginEdit is ignored, which keeps the snapshot from the first call.
			if (inEdit) return;
			this.inEdit = true;
			// MemberwiseClone copies the fields, so the clone keeps Value as it was when the edit
			// began.
			this.backupCopy = this.MemberwiseClone() as DoubleValueDataModel;
		}
		/// <summary>    
		/// Discards changes since the last  
		/// <see cref="M:System.ComponentModel.IEditableObject.BeginEdit" /> call.    
		/// </summary>    
		public void CancelEdit()
		{
			if (!this.inEdit) return;
			this.inEdit = false;
			// Restoring through the setter raises PropertyChanged only if Value changed during the
			// edit.
			this.Value = this.backupCopy.Value;
		}
		/// <summary>    
		/// Pushes changes since the last    
		/// <see cref="M:System.ComponentModel.IEditableObject.BeginEdit" /> 
		/// or    
		/// <see cref="M:System.ComponentModel.IBindingList.AddNew" /> 
		/// call into the underlying object.    
		/// </summary>    
		public void EndEdit()
		{
			if (!this.inEdit) return;
			this.inEdit = false;
			this.backupCopy = null;
		}
		#endregion
		#region INotifyPropertyChanged Members.    
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion    
	}
}
