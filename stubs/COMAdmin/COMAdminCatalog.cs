// Stand-in of the COM+ catalog (COMAdmin): a plain in-memory catalog with the members that the
// installer calls. Its collections start empty, as on a machine with no COM+ applications.
using System.Collections.Generic;

namespace COMAdmin
{
    public interface ICatalogObject
    {
        object Name { get; }
        void set_Value(string bstrPropName, object val);
    }

    public interface ICatalogCollection
    {
        void Populate();
        int Count { get; }
        object this[int lIndex] { get; }
        int SaveChanges();
    }

    public class COMAdminCatalog
    {
        public object GetCollection(string bstrCollName)
        {
            return new CatalogCollection();
        }

        public void ShutdownApplication(string bstrApplIdOrName)
        {
        }

        class CatalogCollection : ICatalogCollection
        {
            readonly List<ICatalogObject> _items = new List<ICatalogObject>();

            public void Populate() { }
            public int Count { get { return _items.Count; } }
            public object this[int lIndex] { get { return _items[lIndex]; } }
            public int SaveChanges() { return 0; }
        }
    }
}
