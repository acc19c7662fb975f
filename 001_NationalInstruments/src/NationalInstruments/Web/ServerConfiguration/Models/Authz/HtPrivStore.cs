/*
 * Loads an application's privilege definition, its add-ons and its current store, merges them into
 * the store, and on commit saves the store and a route file that points at it. Load must run
 * before CommitAsync, since the store's entries exist only after its Load; committing first would
 * save an empty store. Duplicate definitions, dropped privileges and an empty definition come back
 * from Load as a list of load errors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.Web.ServerConfiguration.Models.Authz
{
    /// <summary>
    /// An application's privilege store (.htpriv: privilege=roles, comma separated), merged from
    /// its privilege definition and its add-ons' (privilege=default roles; the key Disabled=true
    /// disables the application). Existing role assignments are kept, new privileges get their
    /// default roles, and privileges no longer defined are dropped.
    /// </summary>
    public sealed class HtPrivStore
    {
        private const string DisabledKey = "Disabled";

        private readonly string _application;
        private readonly ConfFile _store;
        private readonly ConfFile _definition;
        private readonly List<ConfFile> _addons;
        private readonly ConfFile _routeConf;

        public HtPrivStore(string application, ConfFile store, ConfFile definition, IEnumerable<ConfFile> addons, ConfFile routeConf)
        {
            _application = application;
            _store = store;
            _definition = definition;
            // A null list of add-ons is treated as none.
            _addons = addons?.ToList() ?? new List<ConfFile>();
            _routeConf = routeConf;
        }

        public bool HasPrivilegeDefinitions { get; private set; }

        public bool IsDisabled { get; private set; }

        /// <summary>Loads the files and merges the definitions into the store.</summary>
        public IEnumerable<ILoadError> Load()
        {
            var errors = new List<ILoadError>();
            _definition.Load();
            _store.Load();
            // Only an exact, case-sensitive 'true' disables the application; any other value, or
            // no Disabled key, leaves it enabled.
            IsDisabled = _definition[DisabledKey] == "true";

            var defined = new Dictionary<string, string>();
            // The definition is read first, so on a name clash its default roles beat an add-on's,
            // and among add-ons the earlier one wins.
            foreach (var file in new[] { _definition }.Concat(_addons))
            {
                if (file != _definition)
                {
                    file.Load();
                }
                foreach (string privilege in file.Keys.Where(k => k != DisabledKey))
                {
                    if (defined.ContainsKey(privilege))
                    {
                        errors.Add(new LoadError("Privilege '" + privilege + "' of " + file.Path + " is already defined.", "The first definition is kept."));
                    }
                    else
                    {
                        defined[privilege] = file[privilege];
                    }
                }
            }
            HasPrivilegeDefinitions = defined.Count > 0;
            // When nothing is defined, the store is left as loaded and nothing is pruned, so no
            // existing role assignment is lost.
            if (!HasPrivilegeDefinitions)
            {
                errors.Add(new LoadError("No privileges are defined for " + _application + " in " + _definition.Path + ".", string.Empty));
                return errors;
            }

            // ToList copies the keys first, because setting a key to null removes it from the list
            // being walked.
            foreach (string privilege in _store.Keys.Where(k => !defined.ContainsKey(k)).ToList())
            {
                errors.Add(new LoadError("Privilege '" + privilege + "' is no longer defined for " + _application + ".", "It is removed from the store."));
                _store[privilege] = null;
            }
            // Only privileges missing from the store get their defaults. With store a=admin and
            // definitions a=everyone and b=operator, the store becomes a=admin, b=operator.
            foreach (var privilege in defined.Where(p => _store[p.Key] == null))
            {
                _store[privilege.Key] = privilege.Value;
            }
            return errors;
        }

        /// <summary>Saves the store and writes the application's route file.</summary>
        public Task CommitAsync() =>
            Task.Run(() =>
            {
                // The store is saved before the route file that records its path.
                _store.Save();
                _routeConf["Application"] = _application;
                _routeConf["PrivilegeStore"] = _store.Path;
                _routeConf.Save();
            });
    }
}
