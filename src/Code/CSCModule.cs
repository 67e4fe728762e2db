/*
 * Keeps module records as one XML list in App_Data/modules.xml. Every call reads the whole file
 * again, and GetByPrimaryKey gives null for an unknown ID.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Web.Hosting;
using Base.Business.Entities;
using Welravia.Library.Utils;

namespace Base.Service.Client {

    // the site's modules, kept in App_Data/modules.xml
    public class CSCModule {

        public static CSCModule Instance() {
            return new CSCModule();
        }

        public CEModule GetByPrimaryKey(int moduleID) {
            return load().Find(o => o.ModuleID == moduleID);
        }

        public void Save(NameValueCollection appSettings, CEModule module, string description) {

            List<CEModule> _modules = load();
            // FindIndex gives -1 for an ID not in the file, and the indexer then throws, so Save
            // can only replace an existing module and never add one.
            _modules[_modules.FindIndex(o => o.ModuleID == module.ModuleID)] = module;
            File.WriteAllText(getPath(), CLibraryUtils.Serialize(_modules));

        }

        private static List<CEModule> load() {
            return CLibraryUtils.Deserialize<List<CEModule>>(File.ReadAllText(getPath()));
        }

        private static string getPath() {
            return HostingEnvironment.MapPath("~/App_Data/modules.xml");
        }

    }

}
