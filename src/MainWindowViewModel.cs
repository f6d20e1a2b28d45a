/*
 * Single shared view model holding the main window's mod list. The constructor registers a
 * resolver that loads missing assemblies from embedded resources. It then starts a background
 * fetch that replaces Mods and raises a change notification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ModDownloader.JSON;

namespace ModDownloader {
    public class MainWindowViewModel : ObservableObject {
        public static MainWindowViewModel Instance = new MainWindowViewModel();

        /// <summary>
        /// True while any mod reports Downloading; Mod.Download reads it to allow one download at a
        /// time.
        /// </summary>
        public bool Downloading { get { return Mods.Count(mod => mod.ModStatus == ModStatus.Downloading) > 0; } }
        public List<Mod> Mods { get; private set; } = new List<Mod>();

        public MainWindowViewModel() : base(true) {
            AppDomain.CurrentDomain.AssemblyResolve += (object sender, ResolveEventArgs eventArgs) => {
                // Maps the simple name to a resource, so 'Newtonsoft.Json, Culture=neutral' looks
                // for 'ModDownloader.Resources.Newtonsoft.Json.dll'; returning null leaves the
                // load failing as usual.
                using (Stream assemblyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("ModDownloader.Resources.{0}.dll", eventArgs.Name.Split(',')[0]))) {
                    if (assemblyStream == null) {
                        return null;
                    }

                    byte[] assemblyData = new byte[assemblyStream.Length];
                    assemblyStream.Read(assemblyData, 0, (int)assemblyStream.Length);
                    return Assembly.Load(assemblyData);
                }
            };

            GetMods();
        }

        private void GetMods() {
            System.Threading.Tasks.Task.Factory.StartNew(delegate {
               Mods = Data.GetMods();
               OnPropertyChanged("Mods");
            });
        }
    }
}
