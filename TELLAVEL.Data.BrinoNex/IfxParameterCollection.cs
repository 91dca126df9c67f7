/*
 * Keeps a command's IfxParameter list in a List and serves it through the DbParameterCollection
 * contract, so the base class's indexers by position or by name arrive at GetParameter and
 * SetParameter here. Every member that changes the list first clears _bindingIsValid: Add,
 * AddRange through Add, Insert, Remove, both RemoveAt forms, Clear, and SetParameter, which the
 * indexer setter also uses. That way the flag can stay true only while the list is untouched. Name
 * lookups compare ParameterName with OrdinalIgnoreCase and take the first match. The by-name
 * getter, setter and RemoveAt throw through IndexOfExisting rather than getting -1.
 */
namespace TELLAVEL.Data.BrinoNex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Common;

    public sealed class IfxParameterCollection : DbParameterCollection
    {
        /// <summary>
        /// Insertion order is kept, and a parameter's place in this list is its position.
        /// </summary>
        readonly List<IfxParameter> _items = new List<IfxParameter>();
        internal bool CollectionIsBound;
        bool _bindingIsValid;

        internal IfxParameterCollection(IfxCommand parent)
        {
        }

        /// <summary>
        /// Whether the parameters bound at the last execution still stand; any change to the
        /// collection clears it.
        /// </summary>
        internal bool BindingIsValid
        {
            get { return _bindingIsValid; }
            set { _bindingIsValid = value; }
        }

        /// <summary>
        /// Hides the base indexer so that it returns IfxParameter. The setter goes through
        /// SetParameter, so assigning here also clears the binding flag.
        /// </summary>
        public new IfxParameter this[int index]
        {
            get { return _items[index]; }
            set { SetParameter(index, value); }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override object SyncRoot
        {
            get { return ((ICollection)_items).SyncRoot; }
        }

        /// <summary>
        /// When tracing is on, the entry is logged with value, and so is the exit. The cast to
        /// IfxParameter throws InvalidCastException for any other type before the list changes, but
        /// after the flag is cleared. The result is the new item's index: with two items present,
        /// the third Add returns 2.
        /// </summary>
        public override int Add(object value)
        {
            IfxTrace tracer = IfxTrace.GetIfxTrace();
            if(tracer != null) tracer.ApiEntry(value);
            _bindingIsValid = false;
            _items.Add((IfxParameter)value);
            if(tracer != null) tracer.ApiExit();
            return _items.Count - 1;
        }

        /// <summary>
        /// Each element is added in array order through Add, so each is traced and cast on its own.
        /// If one element fails, the ones before it stay added.
        /// </summary>
        public override void AddRange(Array values)
        {
            foreach (object value in values)
            {
                Add(value);
            }
        }

        public override void Clear()
        {
            _bindingIsValid = false;
            _items.Clear();
        }

        public override bool Contains(object value)
        {
            // Matches by the list's equality check on the parameter object, not by name.
            return -1 != IndexOf(value);
        }

        public override bool Contains(string value)
        {
            // Matches by name, ignoring case.
            return -1 != IndexOf(value);
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public override int IndexOf(object value)
        {
            // A value that is not an IfxParameter becomes null through as, so the search finds the
            // first null entry or returns -1.
            return _items.IndexOf(value as IfxParameter);
        }

        public override int IndexOf(string parameterName)
        {
            // Finds the first parameter whose name equals parameterName, ignoring case: "ID" finds
            // "id". Returns -1 when none matches.
            return _items.FindIndex(delegate(IfxParameter p) { return String.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase); });
        }

        public override void Insert(int index, object value)
        {
            _bindingIsValid = false;
            _items.Insert(index, (IfxParameter)value);
        }

        public override void Remove(object value)
        {
            _bindingIsValid = false;
            _items.Remove((IfxParameter)value);
        }

        public override void RemoveAt(int index)
        {
            _bindingIsValid = false;
            _items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            // A name that is not present throws here, and the list is left as it was.
            RemoveAt(IndexOfExisting(parameterName));
        }

        protected override DbParameter GetParameter(int index)
        {
            return _items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            return _items[IndexOfExisting(parameterName)];
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            _bindingIsValid = false;
            _items[index] = (IfxParameter)value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            SetParameter(IndexOfExisting(parameterName), value);
        }

        /// <summary>
        /// Turns IndexOf's -1 into an IndexOutOfRangeException that names the missing parameter, so
        /// every by-name accessor fails the same way.
        /// </summary>
        int IndexOfExisting(string parameterName)
        {
            int index = IndexOf(parameterName);
            if (-1 == index)
            {
                throw new IndexOutOfRangeException("An IfxParameter with ParameterName '" + parameterName + "' is not contained by this IfxParameterCollection.");
            }
            return index;
        }
    }
}
