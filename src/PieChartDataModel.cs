/*
 * Holds one pie-chart row with a name, its number and its share, editable by bound views. Each
 * setter raises PropertyChanged only on a real change, and validation rejects a blank Name.
 * BeginEdit takes a shallow snapshot, CancelEdit writes the three fields back through the setters,
 * and EndEdit keeps the edits and discards the snapshot.
 */
using System;
using System.ComponentModel;

namespace LorraRex
{
	public class PieChartDataModel : IEditableObject, INotifyPropertyChanged, IDataErrorInfo
    {
		String _name;
		double _value;
		double _slice;
		#region Public Properties.    
		public String Name
		{
			get
			{
				return _name;
			}
			set
			{
				// String equality compares contents, so assigning an equal name raises no event.
				if (_name == value)
					return;
				_name = value;
				OnPropertyChanged("Name");
			}
		}
		public double Value
		{
			get
			{
				return _value;
			}
			set
			{
				if (_value == value)
					return;
				_value = value;
				OnPropertyChanged("Value");
			}
		}
		public double Slice
		{
			get
			{
				return _slice;
			}
			set
			{
				if (_slice == value)
					return;
				_slice = value;
				OnPropertyChanged("Slice");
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
                // The checks run in the order Name, Value, Slice, and the first message wins. Only
                // Name can fail, so a row named "  " reports "The record name must not be empty.".
                string error = this["Name"];
                if (!string.IsNullOrEmpty(error))
                    return error;
				error = this["Value"];
				if (!string.IsNullOrEmpty(error))
					return error;
				error = this["Slice"];
				if (!string.IsNullOrEmpty(error))
					return error;
				return string.Empty;

            }
        }
		/// <summary>    /// Gets the error message for the property with  /// given name.  /// </summary>  
		public string this[string columnName]
		{
			get
			{
				if (columnName == "Name")
				{
					// Null, empty and whitespace-only names all fail.
					if (string.IsNullOrEmpty(Name) || string.IsNullOrWhiteSpace(Name))
					{
						return "The record name must not be empty.";
					}
					else
						return string.Empty;
				}
				else if (columnName == "Value")
				{
					// Value and Slice accept any number, including zero and negatives.
					return string.Empty;
				}
				else if (columnName == "Slice")
				{
					return string.Empty;
				}
				else
					return "Unknown property " + columnName + "!";
			}
		}
		#endregion
		#region IEditableObject.    
		private PieChartDataModel backupCopy;
        private bool inEdit;
		/// <summary>    
		/// Begins an edit on an object.    
		/// </summary>    
		public void BeginEdit()
		{
			// A second BeginEdit before EndEdit or CancelEdit is ignored, so the first snapshot
			// survives.
			if (inEdit) return;
			this.inEdit = true;
			// The shallow copy shares the Name string, which is enough because strings cannot
			// change in place.
			this.backupCopy = this.MemberwiseClone() as PieChartDataModel;
		}
		/// <summary>    
		/// Discards changes since the last  
		/// <see cref="M:System.ComponentModel.IEditableObject.BeginEdit" /> call.    
		/// </summary>    
		public void CancelEdit()
		{
			if (!this.inEdit) return;
			this.inEdit = false;
			// Each field goes back through its setter, so views get one event for each field that
			// actually changed.
			this.Name = this.backupCopy.Name;
			this.Value = this.backupCopy.Value;
			this.Slice = this.backupCopy.Slice;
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
			// Once inEdit is cleared, a later CancelEdit returns early.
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
