/*
 * Caches module settings in the ASP.NET runtime cache, keyed by module number, so the module store
 * is read only on a miss. Later changes to the store show only after ClearModuleCacheByID or
 * CCacheManager.ClearAll removes the entry.
 */
using System.Collections;
using System.Linq;
using System.Web;
using Base.Business.Entities;
using Base.Business.Entities.ModuleSetting;
using Base.Service.Client;
using Welravia.Library.Utils;

public static class CModuleManager {

    public static CMSSite SiteSettings {
        get {

            // For Site (1) the key is "Module_1".
            string _key = getCacheKey(enCEModule.Site);
            CMSSite _settings = (CMSSite)HttpRuntime.Cache[_key];

            if (_settings == null) {
                _settings = CLibraryUtils.Deserialize<CMSSite>(CSCModule.Instance().GetByPrimaryKey((int)enCEModule.Site).Arguments);
                HttpRuntime.Cache.Insert(_key, _settings);
            }

            return _settings;

        }
    }

    public static void ClearModuleCacheByID(enCEModule module) {
        HttpRuntime.Cache.Remove(getCacheKey(module));
    }

    private static string getCacheKey(enCEModule module) {
        return string.Format("Module_{0}", (int)module);
    }

}

public static class CCacheManager {

    public static void ClearAll() {

        // The keys are copied to a list first, so removing entries does not alter the cache while
        // it is enumerated.
        foreach (string _key in HttpRuntime.Cache.Cast<DictionaryEntry>().Select(o => (string)o.Key).ToList()) {
            HttpRuntime.Cache.Remove(_key);
        }

    }

}
