/*
 * Whether a mod is idle or downloading; drives the one-at-a-time check.
 */
using System.ComponentModel;

namespace ModDownloader.JSON {
	public enum ModStatus {
        [Description("Stopped")]
        Stopped,
        [Description("Downloading")]
        Downloading
    }
}
