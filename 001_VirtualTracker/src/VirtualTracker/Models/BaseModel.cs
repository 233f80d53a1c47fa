using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using VirtualTracker.Validation;

namespace VirtualTracker.Models
{
    /// <summary>
    /// Property change notification for the models and view models.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Whether the task's due date warrants a warning (overdue or approaching while the task is still open).
        /// </summary>
        public bool ValidateDueDate(DateTimeOffset dueDate, string taskName, string status)
        {
            return DueDateValidator.IsDueDateWarning(dueDate, taskName, status, DateTimeOffset.Now);
        }
    }
}
