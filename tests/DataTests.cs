/*
 * Checks that the JSON served at the api path deserializes into Data, with mods ordered by folder
 * and each file listed with its hash, size and url.
 */
using System.Linq;
using ModDownloader.JSON;
using Newtonsoft.Json;
using Xunit;

namespace ModDownloader.Tests {
    public class DataTests {
        [Fact]
        public void ModListGivesTheServedModsWithTheirFiles() {
            using (ModListServer server = new ModListServer()) {
                server.AddFile("ModA", "mod.cpp", "hello\n");
                server.AddFile("ModA", "addons/a.pbo", "data");
                server.AddFile("ModB", "mod.cpp", "b");

                // as Data.GetMods reads each list
                Data json = JsonConvert.DeserializeObject<Data>(Http.Get(server.Url + "api"));

                Assert.Equal(new[] { "ModA", "ModB" }, json.Mods.Select(mod => mod.Folder));
                Mod modA = json.Mods[0];
                Assert.False(modA.IsSteamMod);
                Assert.Equal(ModType.Mod, modA.Type);
                // Ordinal order puts addons/a.pbo before mod.cpp, which is why mod.cpp is Files[1]
                // in the asserts below.
                Assert.Equal(new[] { "addons/a.pbo", "mod.cpp" }, modA.Files.Select(file => file.File));
                Assert.Equal("b1946ac92492d2347c6235b4d2611184", modA.Files[1].Md5);
                // Six bytes: the five letters of hello plus the newline.
                Assert.Equal(6, modA.Files[1].Size);
                Assert.Equal(server.Url + "ModA/mod.cpp", modA.Files[1].Url.ToString());
            }
        }
    }
}
