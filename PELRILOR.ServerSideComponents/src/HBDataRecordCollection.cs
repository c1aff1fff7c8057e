/*
 * Wraps a data reader so its records can be enumerated. The enumerator is created once in the
 * constructor, and GetEnumerator returns that same instance on every call rather than a new one.
 */
using System;
using System.Collections;
using System.Data;

namespace PELRILOR.ServerSideComponents
{
    [Serializable]
    internal sealed class HBDataRecordCollection : IEnumerable
    {
        #region Fields
        private IEnumerator _enumerator;
        #endregion Fields

        #region Constructors
        public HBDataRecordCollection(IDataReader reader)
        {
            _enumerator = new HBDataRecordEnumerator(reader);
        }
        #endregion Constructors

        #region IEnumerable implemetnation
        public IEnumerator GetEnumerator()
        {
            return _enumerator;
        }
        #endregion IEnumerable implemetnation
    }
}
