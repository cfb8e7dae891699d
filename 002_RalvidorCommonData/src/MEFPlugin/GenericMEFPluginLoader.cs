/*
 * Finds exports of type T in the assemblies of the given directory through MEF: a directory
 * catalog feeds a composition container, and ComposeParts fills the [ImportMany] Plugins property
 * of this instance. Any failure in the catalog or in composition is swallowed, so callers can find
 * Plugins null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace Ralvidor.CommonData.MEFPlugin
{
    public class GenericMEFPluginLoader<T>
    {
        private CompositionContainer _Container;

        [ImportMany]
        public IEnumerable<T> Plugins { get; set; }

        public GenericMEFPluginLoader(string path)
        {
            try
            {
                DirectoryCatalog dirCatalog = new DirectoryCatalog(path);
                AggregateCatalog agrCatalog = new AggregateCatalog(dirCatalog);
                _Container = new CompositionContainer(agrCatalog);
                _Container.ComposeParts(this);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
