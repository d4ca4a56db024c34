/*
 * A Bundles file holding one line that the backend rejects is placed in a temp install folder, and
 * the program is started fresh. The install is then selected through the UI. The test checks that
 * the backend reports an error, that the error is shown instead of the table loader, and that the
 * saved install path is emptied.
 */
using System.IO;
using Chaos.Data;
using Newtonsoft.Json;
using Rust.FileSystem;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The install's bundles file: a line the backend can't parse stops the load.
    /// </summary>
    public class StartRuleTests
    {
        [Fact]
        public void BrokenBundles_ShowLoadingErrorAndForgetThePath()
        {
            var install = App.TempFolder();
            Directory.CreateDirectory(Path.Combine(install, "Bundles"));
            // The file is Bundles/Bundles inside the chosen install folder.
            File.WriteAllText(Path.Combine(install, "Bundles", "Bundles"), "scrap|Scrap|many|false\n");
            App.StartFresh();

            // The folder path is given as the dialog's answer, and "wait 1" lets the backend's
            // load finish before the output is read.
            var shown = App.Run("click SelectInstall", install, "wait 1", "show");

            Assert.True(FileSystem.Backend.isError);
            Assert.Contains($"\"{FileSystem.Backend.loadingError}\"", shown);
            Assert.DoesNotContain("LoadTablePanel", shown);
            // rust_install_dir holds a JSON string, and an empty string here means the program did
            // not keep the rejected install.
            Assert.Equal(string.Empty, JsonConvert.DeserializeObject<string>(File.ReadAllText(Path.Combine(DataTable.InstallPath, "rust_install_dir"))));
        }
    }
}
