/*
 * Handles the install verbs that create or remove default configuration and per-application
 * privilege stores. RunInstallCommand sends each verb to a handler. Defaults are created or
 * deleted through DefaultsManager. Privilege work works out an application name, finds its
 * .htpriv, .xml and add-on files under the privilege store directory, and then merges or deletes
 * them. Each application also has a route conf file in the app settings directory, which is
 * deleted together with its .htpriv file. Async work is waited on, so every verb finishes before
 * the command returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Web.ServerConfiguration.Models;
using NationalInstruments.Web.ServerConfiguration.Models.Authz;
using NationalInstruments.Web.ServerConfiguration.ViewModels;

namespace NationalInstruments.Web.ServerConfiguration.Cmd.Verb
{
    internal static class Install
    {
        /// <summary>
        /// One lambda per verb, each passing that verb's options and the shared configuration to
        /// its handler.
        /// </summary>
        public static void RunInstallCommand(ParsedCommand<InstallOptions> cmd, IServerConfiguration config)
        {
            cmd.HandleVerbs(
                o => HandleDefaults(o.DefaultsVerb, config),
                o => HandlePrivilege(o.PrivilegeVerb, config),
                o => HandleRemoveDefaults(o.RemoveDefaultsVerb, config),
                o => HandleRemovePrivilege(o.RemovePrivilegeVerb, config)
            );
        }

        private static void HandleDefaults(InstallDefaultsOptions options, IServerConfiguration config)
        {
            DefaultsManager defaultsManager = new DefaultsManager(config);
            // With no File option the whole defaults set is created; with a file, the defines come
            // from that file.
            Task installDefaults = String.IsNullOrEmpty(options.File) ?
                                        defaultsManager.CreateFromDefaultsAsync(true) :
                                        defaultsManager.CreateDefinesFromDefaultsAsync(
                                                options.File, true
                                        );
            // Blocks until the defaults are written, because the reload below must see them.
            installDefaults.GetAwaiter().GetResult();

            //
            // We could have pulled a setting for the services into the config via the defaults
            // But the app could be running and may have rewritten its service files on exit
            // So now we need to reload and commit (which will ultimately run a reload of the
            //    services to be rewritten based on our defaults set above
            //
            IMainWindowViewModel mainWindowVM = config.Load(false);
            // Commits only when the reload left changes and the server is configured; otherwise
            // nothing is written.
            if (mainWindowVM.IsModelChanged && mainWindowVM.IsServerConfigured)
            {
                mainWindowVM.CommitAsync(false).GetAwaiter().GetResult();
            }
        }

        private static void HandlePrivilege(PrivilegeInstallOptions options, IServerConfiguration config)
        {
            // Install and add-on removal share UpdatePrivilegeStore; false here means the named
            // add-on must exist.
            UpdatePrivilegeStore(options, config, false);
        }

        /// <summary>
        ///     Return the apache config file for an application
        /// </summary>

        private static ConfFile GetAppRouteConfFile(IServerConfiguration config, string application)
        {
            // The name joins a fixed prefix with the application, so application "foo" gives
            // "75_ni_htpriv_foo.conf".
            return new ConfFile(Path.Combine(config.Paths.AppSettingsStoreDir,
                                             "75_ni_htpriv_" + application + ".conf"), true, false);
        }

        private static void UpdatePrivilegeStore(PrivilegeInstallOptions options,
                                                 IServerConfiguration config,
                                                 bool removeAddon)
        {
            // Uses the application option if given, else the file name without extension, so
            // "dir/myapp.xml" gives "myapp". When the option is given, PrivilegeFile names an
            // add-on instead.
            string application = options.PrivilegeApplication ??
                                    Path.GetFileNameWithoutExtension(options.PrivilegeFile);

            string storeDest = Path.Combine(config.Paths.PrivStoreDir, application + ".htpriv");
            string definitionStore = Path.Combine(config.Paths.PrivStoreDir, application + ".xml");
            string addonsDir = Path.Combine(config.Paths.PrivStoreDir, application);
            // Null when the application has no add-on folder; the store then gets no add-on
            // definitions.
            var addonDefinitions = Directory.Exists(addonsDir) ?
                                        Directory.GetFiles(addonsDir) : null;

            // The .xml definitions must exist for both install and add-on removal.
            if (!File.Exists(definitionStore))
            {
                throw new ConfigurationErrorException(String.Format(
                    Cmd.Properties.Resources.PrivilegeDefinitionNotFound_Path,
                    definitionStore
                ));
            }

            //
            // Handle addon arguments
            //
            if (options.PrivilegeApplication != null)
            {
                // Contains compares exact strings, so this path must match how Directory.GetFiles
                // spells the file; an absolute PrivilegeFile replaces the folder under
                // Path.Combine rules.
                string addonPath = Path.Combine(addonsDir, options.PrivilegeFile);
                if (!removeAddon)
                {
                    // The add-on must be in the application's add-on folder; no folder means it
                    // is not found either.
                    if (addonDefinitions == null || !addonDefinitions.Contains(addonPath))
                    {
                        throw new ConfigurationErrorException(String.Format(
                            Cmd.Properties.Resources.PrivilegeAddonDefinitionNotFound_Path, addonPath
                        ));
                    }
                }
                else
                {
                    // Removal only drops the add-on from the merge list and does not delete its
                    // file; with no add-on folder the list stays null.
                    addonDefinitions = addonDefinitions?.Except(new string[] { addonPath }).ToArray();
                }
            }

            //
            // Merge the selected privilege file(s)
            //
            HtPrivStore store = new HtPrivStore(
                application,
                new ConfFile(storeDest, true /* Save after load */, false),
                new ConfFile(definitionStore, false, false),
                addonDefinitions?.Select(p => new ConfFile(p, false, false)),
                GetAppRouteConfFile(config, application)
            );

            // An error without a resolution always aborts with its summary; one with a resolution
            // is tolerated unless the store has no privilege definitions.
            foreach (ILoadError load in store.Load())
            {
                //
                // If there are more privileges defined in the .htpriv than the .xml, the merge
                // is aborted to avoid bad routing.
                //
                if (String.IsNullOrEmpty(load.Resolution) || !store.HasPrivilegeDefinitions)
                    throw new ConfigurationErrorException(load.Summary);
            }

            // A disabled store is not saved; its .htpriv and route conf files are deleted instead.
            if (store.IsDisabled)
            {
                RemovePrivilegeApplication(config, application);
            }
            else
            {
                // Blocks until the merged store is saved; Task.Wait wraps failures in
                // AggregateException.
                store.CommitAsync().Wait();
            }
        }

        private static void HandleRemoveDefaults(RemoveDefaultsOptions options,
                                                 IServerConfiguration config)
        {
            DefaultsManager defaultsManager = new DefaultsManager(config);

            // With no file the DeleteNonDefaults path runs; with a file, only the defines tied to
            // that file are deleted.
            if (String.IsNullOrEmpty(options.File))
            {
                defaultsManager.DeleteNonDefaults();
                return;
            }
            defaultsManager.DeleteDefaultDefines(options.File);
        }

        private static void HandleRemovePrivilege(PrivilegeInstallOptions options,
                                                  IServerConfiguration config)
        {
            // With an application named, only one add-on is removed and the store is rebuilt;
            // otherwise the whole application is removed.
            if (options.PrivilegeApplication != null)
            {
                UpdatePrivilegeStore(options, config, true);
                return;
            }

            // The name comes only from the file name; the file itself is never opened.
            string application = Path.GetFileNameWithoutExtension(options.PrivilegeFile);
            RemovePrivilegeApplication(config, application);
        }

        private static void RemovePrivilegeApplication(IServerConfiguration config,
                                                       string storeName)
        {
            string storeDest = Path.Combine(config.Paths.PrivStoreDir, storeName + ".htpriv");

            if (File.Exists(storeDest))
                File.Delete(storeDest);

            // The route conf is deleted even when no .htpriv file existed.
            GetAppRouteConfFile(config, storeName).Delete();
        }
    }
}
