/*
 * Root of the mod-list JSON, plus the loader that merges the lists from two endpoints and drops
 * Workshop mods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;

namespace ModDownloader.JSON {
    public class Data {
		[JsonProperty(PropertyName = "mods")]
		public ObservableCollection<Mod> Mods;
		
		public static List<Mod> GetMods() {
            string[] urls = { "https://first.modlist.example/api", "https://second.modlist.example/api"};
            List<Mod> mods = new List<Mod>();

            // Lists are fetched in order and appended. Any failure, including a missing mods
            // array, shows an error box and exits the process with code 0.
            foreach (string url in urls) {
                try {
                    Data json = JsonConvert.DeserializeObject<Data>(Http.Get(url));
                    mods.AddRange(json.Mods.Where(mod => !mod.IsSteamMod));
                } catch {
                    MessageBox.Show("There was an error", "Error");
                    Environment.Exit(0);
                }
            }
            return mods;
		}
	}
}
