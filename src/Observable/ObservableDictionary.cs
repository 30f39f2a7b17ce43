using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Observable
{
    [Serializable]
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public ObservableDictionary()
        {
        }

        /// <summary>
        /// This is the serialization constructor; without it, deserializing the dictionary fails.
        /// </summary>
        protected ObservableDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
