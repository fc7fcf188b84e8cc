/*
 * Makes ObservableCollection's protected change notifications callable from outside, so any code
 * can raise PropertyChanged and CollectionChanged; TriggerReset sends a Reset, telling listeners
 * to treat the whole collection as changed.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Alvotor.Utilities.Observables
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public void TriggerPropertyChanged(PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e);
        }

        public void TriggerCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            OnCollectionChanged(e);
        }

        public void TriggerReset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
