using System;
using System.Collections.ObjectModel;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Observable.Range
{
    [Serializable]
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
    }
}
