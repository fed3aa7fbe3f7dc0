/*
 * Raises PropertyChanged later on the UI thread through BeginInvoke. Handlers are read when the
 * queued action runs, not when OnPropertyChanged is called, so subscribers see the event
 * asynchronously.
 */
using System.ComponentModel;
using System.Windows;

namespace IPMIAdmin
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {

            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                var handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }));


        }
    }
}
