using System;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// What changed, and the value (usually an ID) it changed for.
    /// </summary>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(ValueChangeType changeType, T changedValue)
        {
            ChangeType = changeType;
            ChangedValue = changedValue;
        }

        public ValueChangeType ChangeType { get; private set; }
        public T ChangedValue { get; private set; }
    }
}
