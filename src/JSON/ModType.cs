/*
 * Kind of mod-list entry, each value with a display description.
 */
using System.ComponentModel;

namespace ModDownloader.JSON {
	public enum ModType {
        [Description("Mod")]
        Mod,
        [Description("Map")]
        Map
    }
}
