/*
 * Splits a node path string into segments and forwards them to the subclass's GetReportNodesCore.
 * The two public entry points differ only in which separators they split on. A null path is passed
 * on as null rather than as an empty array.
 */
using System;
using System.Runtime.InteropServices;
using System.EnterpriseServices;

namespace PELRILOR.ServerSideComponents.Reports
{
    // базовый класс для компонент построения отчетов
    [ComVisible(false)]
    public abstract class HBReporterBase : ServicedComponent, IHBReporter, IHBReporter2
    {
        public HBReporterBase()
        {
        }

        #region IHBReporter Members

        /// <summary>
        /// Splits on '/', '\' or ':' and drops empty pieces, so "/a//b:c" becomes {"a","b","c"}.
        /// </summary>
        public string[] GetReportNodes(string path)
        {
            return GetReportNodesCore(path == null ? null : path.Split(new char[] { '/', '\\', ':' },
                StringSplitOptions.RemoveEmptyEntries));
        }

        // метод, возвращающий список дочерних узлов данкного узла
        protected abstract string[] GetReportNodesCore(string[] path);

        #endregion


        #region IHBReporter2 Members

        /// <summary>
        /// Uses the caller's separator as a whole string; empty pieces are dropped here too.
        /// </summary>
        public string[] GetReportNodes2(string path, string pathSeparator)
        {
            return GetReportNodesCore(path == null ? null : path.Split(new String[] { pathSeparator },
                StringSplitOptions.RemoveEmptyEntries));
        }
        #endregion
    }
}
