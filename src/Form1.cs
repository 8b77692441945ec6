/*
 * Manages mods for one game from a Windows Forms window. On load it checks Thunderstore for a
 * newer build of itself, finds the game folder through the Steam registry key and library list,
 * installs MelonLoader if needed, and fills the grid from local package folders. Packages stay as
 * extracted folders under Mods/Enabled or Mods/Disabled, relative to the working directory, and
 * are named author-name-version; grid cells 2, 1 and 3 rebuild that name. Deploy syncs the game
 * with those folders, so every enable, disable, install or uninstall moves folders first and then
 * calls it. Network calls block with Wait on the UI thread.
 */
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Diagnostics;

namespace HBModManager
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Game folder found in Start; stays null if none is found, and the methods that build
        /// paths from it are only wired up to run once the grid is filled.
        /// </summary>
        private string? game;
        /// <summary>
        /// One shared client for every Thunderstore and archive request.
        /// </summary>
        private readonly HttpClient client = new();
        /// <summary>
        /// Base address of the package API; an environment variable can override it, and every
        /// package lookup is built on it.
        /// </summary>
        private readonly string thunderstore = Environment.GetEnvironmentVariable("THUNDERSTORE_URL") ?? "https://thunderstore.io";
        /// <summary>
        /// Address of the MelonLoader archive that Start extracts into the game folder; an
        /// environment variable can override it.
        /// </summary>
        private readonly string melonLoader = Environment.GetEnvironmentVariable("MELONLOADER_URL") ?? "https://github.com/LavaGang/MelonLoader/releases/download/v0.5.4/MelonLoader.x64.zip";

        public Form1()
        {
            InitializeComponent();
        }

        private void Start(object sender, EventArgs e)
        {
            // Looks up this manager's own package to see whether a newer build is published.
            var task = client.GetStringAsync(thunderstore + "/api/experimental/package/drarovio/HBModManager/");
            task.Wait();
            var package = JsonConvert.DeserializeObject<Package>(task.Result);
            // Compares parsed versions against the fixed 1.2.3, so 1.2.10 counts as newer than
            // 1.2.3 while an equal or lower version falls through to normal startup.
            if (Version.Parse(package!.latest.version_number) > new Version(1, 2, 3))
            {
                MessageBox.Show("There is an update available. Press \"Ok\" to update.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                var task2 = client.GetStreamAsync(package.latest.download_url);
                task2.Wait();
                var tempFile = Path.GetTempFileName();
                var fileStream = new FileStream(tempFile, FileMode.Create);
                task2.Result.CopyTo(fileStream);
                fileStream.Close();
                var path = "";
                using var archive = ZipFile.OpenRead(tempFile);
                // Only the installer executable is taken from the update archive; it is written to
                // the temp folder, overwriting any older copy.
                foreach (var entry in archive.Entries)
                {
                    if (entry.Name == "HBModManagerInstaller.exe")
                    {
                        path = Path.GetTempPath() + entry.Name;
                        entry.ExtractToFile(path, true);
                    }
                }
                Process.Start(path);
                Application.Exit();
            }
            else
            {
                // Both package folders must exist before GetMods, Deploy and the enable or disable
                // moves list or move into them.
                Directory.CreateDirectory("Mods/Enabled");
                Directory.CreateDirectory("Mods/Disabled");
                var steam = Registry.CurrentUser.OpenSubKey("Software\\Valve\\Steam");
                if (steam != null)
                {
                    // Each library folder line holding a drive path yields a candidate game
                    // folder; when several exist, the last one read wins.
                    foreach (var line in File.ReadAllLines(steam.GetValue("SteamPath")!.ToString() + "/steamapps/libraryfolders.vdf"))
                    {
                        var match = DriveRegex().Match(line);
                        if (match.Success)
                        {
                            var drive = line.IndexOf(match.ToString());
                            // Example: a line ending in "D:\\Lib" with doubled backslashes is cut
                            // from "D:", the doubled backslashes become "/", and the closing quote
                            // becomes the steamapps common game suffix, giving
                            // "D:/Lib/steamapps/common/" plus the game's folder name.
                            var path = line[drive..].Replace("\\\\", "/").Replace("\"", "/steamapps/common/Hard Bullet");
                            if (Directory.Exists(path))
                            {
                                game = path;
                            }
                        }
                    }
                    if (game != null)
                    {
                        // Installs MelonLoader when its DLL is missing or its product version is
                        // anything other than exactly "0.5.4".
                        if (!File.Exists(game + "/MelonLoader/MelonLoader.dll") || FileVersionInfo.GetVersionInfo(game + "/MelonLoader/MelonLoader.dll").ProductVersion != "0.5.4")
                        {
                            var task2 = client.GetStreamAsync(melonLoader);
                            task2.Wait();
                            var tempFile = Path.GetTempFileName();
                            using (var stream = task2.Result)
                            using (var fileStream = new FileStream(tempFile, FileMode.Create))
                            {
                                stream.CopyTo(fileStream);
                            }
                            // Extraction overwrites existing files in the game folder.
                            using (var zip = ZipFile.OpenRead(tempFile)) zip.ExtractToDirectory(game, true);
                            File.Delete(tempFile);
                            // Mods and UserData are created here because GetMods and Deploy list
                            // their files.
                            Directory.CreateDirectory(game + "/Mods");
                            Directory.CreateDirectory(game + "/UserData");
                        }
                        // Enabled packages are listed first, so they appear above disabled ones in
                        // the grid.
                        GetMods("Mods/Enabled");
                        GetMods("Mods/Disabled");
                    }
                    else
                    {
                        MessageBox.Show("Hard Bullet is not installed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Application.Exit();
                    }
                }
                else
                {
                    MessageBox.Show("Steam is not installed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Adds one grid row per package folder in the given folder, splitting its name on "-":
        /// "Author-Name-1.0.0" gives author, name and version. The Enabled cell shows whether any
        /// file of the package has a same-named file anywhere under the game's Mods or UserData,
        /// not which folder it sits in.
        /// </summary>
        private void GetMods(string folder)
        {
            foreach (var directory in Directory.GetDirectories(folder))
            {
                var package = Path.GetFileName(directory).Split("-");
                var modded = false;
                foreach (var modFile in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                {
                    foreach (var filePath in Directory.GetFiles(game + "/Mods", "*", SearchOption.AllDirectories))
                    {
                        if (Path.GetFileName(modFile) == Path.GetFileName(filePath))
                        {
                            modded = true;
                        }
                    }
                    foreach (var filePath in Directory.GetFiles(game + "/UserData", "*", SearchOption.AllDirectories))
                    {
                        if (Path.GetFileName(modFile) == Path.GetFileName(filePath))
                        {
                            modded = true;
                        }
                    }
                }
                var updateText = "";
                // One blocking API call per package.
                var task = client.GetStringAsync($"{thunderstore}/api/experimental/package/{package[0]}/{package[1]}/");
                task.Wait();
                var json = JsonConvert.DeserializeObject<Package>(task.Result);
                // Any textual difference from the latest version shows the Update button, so a
                // newer local version would also show it.
                if (json!.latest.version_number != package[2])
                {
                    updateText = "Update";
                }
                mods.Rows.Add(modded, package[1], package[0], package[2], updateText, "Uninstall");
                // Deprecated packages are added and then at once uninstalled, which removes their
                // deployed files and folder, and their row is dropped.
                if (json.is_deprecated)
                {
                    Uninstall(mods.Rows[^1]);
                    mods.Rows.Remove(mods.Rows[^1]);
                }
            }
        }

        /// <summary>
        /// Shows the URL dialog and installs the named package. Splitting a valid package URL on
        /// "/" yields scheme, empty, host and "package", so index 4 is the author and index 5 the
        /// name.
        /// </summary>
        private void Install(object sender, EventArgs e)
        {
            var modInput = new Form2();
            if (modInput.ShowDialog() == DialogResult.OK)
            {
                if (modInput.ModUrl.StartsWith("https://hard-bullet.thunderstore.io/package/"))
                {
                    var modPackage = modInput.ModUrl.Split("/");
                    // MelonLoader is refused because Start already installs it.
                    if (modPackage[4] != "LavaGang" || modPackage[5] != "MelonLoader")
                    {
                        try
                        {
                            // An empty string means InstallMod refused and already showed a
                            // message, so no row is added.
                            string version = InstallMod(modPackage[4], modPackage[5]);
                            if (version != "")
                            {
                                mods.Rows.Add(true, modPackage[5], modPackage[4], version, "", "Uninstall");
                            }
                        }
                        catch (AggregateException ex)
                        {
                            if (ex.InnerException is HttpRequestException request)
                            {
                                // A missing package is recognised by "404" appearing in the inner
                                // exception's message; every other failure is rethrown.
                                if (request.Message.Contains(((int)HttpStatusCode.NotFound).ToString()))
                                {
                                    MessageBox.Show("That mod doesn't exist", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                            }
                            throw;
                        }
                    }
                    else
                    {
                        MessageBox.Show("You do not need to install MelonLoader", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Not a mod URL", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Fetches the package, checks that it is listed in the hard-bullet community, is not
        /// deprecated and has no folder with the same author and name (any version) in either
        /// package folder, then downloads and deploys it. Returns the installed version, or ""
        /// after showing the reason it refused.
        /// </summary>
        private string InstallMod(string author, string name)
        {
            var task = client.GetStringAsync($"{thunderstore}/api/experimental/package/{author}/{name}/");
            task.Wait();
            var mod = JsonConvert.DeserializeObject<Package>(task.Result);
            bool modded = false;
            foreach (var community in mod!.community_listings)
            {
                if (community.community == "hard-bullet")
                {
                    modded = true;
                }
            }
            if (modded)
            {
                if (!mod.is_deprecated)
                {
                    bool installed = false;
                    foreach (var directory in Directory.GetDirectories("Mods/Enabled"))
                    {
                        var package = Path.GetFileName(directory).Split("-");
                        if (package[0] == author && package[1] == name)
                        {
                            installed = true;
                        }
                    }
                    foreach (var directory in Directory.GetDirectories("Mods/Disabled"))
                    {
                        var package = Path.GetFileName(directory).Split("-");
                        if (package[0] == author && package[1] == name)
                        {
                            installed = true;
                        }
                    }
                    if (!installed)
                    {
                        // Download may call back into this method for dependencies, so one install
                        // can add several folders and deploy several times.
                        Download(mod);
                        Deploy(this, new EventArgs());
                        return mod.latest.version_number;
                    }
                    else
                    {
                        MessageBox.Show("This mod is already installed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("This mod is deprecated and no longer works", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show("This mod is not made for Hard Bullet", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return "";
        }

        /// <summary>
        /// Extracts the package into Mods/Enabled under its full_name, then installs each
        /// dependency that has no folder yet. The main package is extracted before the loop, so a
        /// dependency that points back at it finds it installed and the recursion stops.
        /// </summary>
        private void Download(Package mod)
        {
            var task = client.GetStreamAsync(mod.latest.download_url);
            task.Wait();
            var tempFile = Path.GetTempFileName();
            using (var stream = task.Result)
            using (var fileStream = new FileStream(tempFile, FileMode.Create))
            {
                stream.CopyTo(fileStream);
            }
            ZipFile.ExtractToDirectory(tempFile, "Mods/Enabled/" + mod.latest.full_name);
            File.Delete(tempFile);
            foreach (var dependancy in mod.latest.dependencies!)
            {
                // Dependency strings split the same way as folder names, so index 0 is the author
                // and index 1 the name.
                var package = dependancy.Split("-");
                if (package[0] != "LavaGang" || package[1] != "MelonLoader")
                {
                    bool installed = false;
                    foreach (var directory in Directory.GetDirectories("Mods/Enabled"))
                    {
                        var packageName = Path.GetFileName(directory).Split("-");
                        if (packageName[0] == package[0] && packageName[1] == package[1])
                        {
                            installed = true;
                        }
                    }
                    foreach (var directory in Directory.GetDirectories("Mods/Disabled"))
                    {
                        var packageName = Path.GetFileName(directory).Split("-");
                        if (packageName[0] == package[0] && packageName[1] == package[1])
                        {
                            installed = true;
                        }
                    }
                    if (!installed)
                    {
                        string version = InstallMod(package[0], package[1]);
                        if (version != "")
                        {
                            // Dependency rows are added here; the caller adds the row for the
                            // package it asked for.
                            mods.Rows.Add(true, package[1], package[0], version, "", "Uninstall");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the folder name author-name-version from the row and moves the folder to
        /// Disabled if it is enabled. Deploy then deletes its files from the game, and only then is
        /// the folder removed; deleting first would leave its files deployed.
        /// </summary>
        private void Uninstall(DataGridViewRow row)
        {
            var modName = row.Cells[2].Value.ToString() + "-" + row.Cells[1].Value.ToString() + "-" + row.Cells[3].Value.ToString();
            if (Directory.Exists("Mods/Enabled/" + modName))
            {
                Directory.Move("Mods/Enabled/" + modName, "Mods/Disabled/" + modName);
            }
            Deploy(this, new EventArgs());
            Directory.Delete("Mods/Disabled/" + modName, true);
        }

        /// <summary>
        /// Copies .dll files to the game's Mods, .npc files to UserData/CustomNPCs and .hbm files
        /// to UserData/CustomMaps, overwriting; other extensions are skipped. It then deletes any
        /// file under Mods or UserData whose name matches a file of a disabled package. Removal
        /// runs after copying, so a file name shared by an enabled and a disabled package ends up
        /// removed.
        /// </summary>
        private void Deploy(object sender, EventArgs e)
        {
            foreach (var directory in Directory.GetDirectories("Mods/Enabled"))
            {
                foreach (var modFile in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                {
                    switch (Path.GetExtension(modFile))
                    {
                        case ".dll":
                            File.Copy(modFile, game + "/Mods/" + Path.GetFileName(modFile), true);
                            break;
                        case ".npc":
                            Directory.CreateDirectory(game + "/UserData/CustomNPCs");
                            File.Copy(modFile, game + "/UserData/CustomNPCs/" + Path.GetFileName(modFile), true);
                            break;
                        case ".hbm":
                            Directory.CreateDirectory(game + "/UserData/CustomMaps");
                            File.Copy(modFile, game + "/UserData/CustomMaps/" + Path.GetFileName(modFile), true);
                            break;
                    }
                }
            }
            foreach (var directory in Directory.GetDirectories("Mods/Disabled"))
            {
                foreach (var modFile in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                {
                    foreach (var filePath in Directory.GetFiles(game + "/Mods", "*", SearchOption.AllDirectories))
                    {
                        if (Path.GetFileName(modFile) == Path.GetFileName(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                    foreach (var filePath in Directory.GetFiles(game + "/UserData", "*", SearchOption.AllDirectories))
                    {
                        if (Path.GetFileName(modFile) == Path.GetFileName(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears each cell selection as soon as it happens, so rows never show as selected.
        /// </summary>
        private void Unselect(object sender, DataGridViewCellStateChangedEventArgs e)
        {
            if (e.StateChanged == DataGridViewElementStates.Selected)
            {
                e.Cell.Selected = false;
            }
        }

        /// <summary>
        /// Header clicks have RowIndex -1 and are ignored. Column 4 acts only while its text is
        /// "Update", column 5 uninstalls and drops the row, and column 0 toggles enablement.
        /// </summary>
        private void ButtonClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                if (e.ColumnIndex == 4 && mods.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString() == "Update")
                {
                    Update(mods.Rows[e.RowIndex]);
                }
                if (e.ColumnIndex == 5)
                {
                    Uninstall(mods.Rows[e.RowIndex]);
                    mods.Rows.Remove(mods.Rows[e.RowIndex]);
                }
                if (e.ColumnIndex == 0)
                {
                    // The grid is read-only, so the checkbox value is flipped here by hand before
                    // its new value picks the folder move direction.
                    mods.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = !(bool)mods.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                    var modName = mods.Rows[e.RowIndex].Cells[2].Value.ToString() + "-" + mods.Rows[e.RowIndex].Cells[1].Value.ToString() + "-" + mods.Rows[e.RowIndex].Cells[3].Value.ToString();
                    if ((bool)mods.Rows[e.RowIndex].Cells[e.ColumnIndex].Value)
                    {
                        Directory.Move("Mods/Disabled/" + modName, "Mods/Enabled/" + modName);
                    }
                    else
                    {
                        Directory.Move("Mods/Enabled/" + modName, "Mods/Disabled/" + modName);
                    }
                    Deploy(sender, e);
                }
            }
        }

        /// <summary>
        /// Uninstall deletes the folder, so InstallMod's installed check passes and the latest
        /// version is fetched into Enabled; the row is then marked enabled with the new version and
        /// no Update button.
        /// </summary>
        private void Update(DataGridViewRow row)
        {
            Uninstall(row);
            string version = InstallMod(row.Cells[2].Value.ToString()!, row.Cells[1].Value.ToString()!);
            if (version != "")
            {
                row.Cells[0].Value = true;
                row.Cells[4].Value = "";
                row.Cells[3].Value = version;
            }
        }

        /// <summary>
        /// Updates every row whose Update cell reads "Update".
        /// </summary>
        private void UpdateAll(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in mods.Rows)
            {
                if (row.Cells[4].Value.ToString() == "Update")
                {
                    Update(row);
                }
            }
        }

        /// <summary>
        /// Uninstalls each row in turn, each with its own Deploy, then clears the grid.
        /// </summary>
        private void UninstallAll(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in mods.Rows)
            {
                Uninstall(row);
            }
            mods.Rows.Clear();
        }

        /// <summary>
        /// Moves every disabled folder to Enabled, ticks every row, then deploys once.
        /// </summary>
        private void EnableAll(object sender, EventArgs e)
        {
            foreach (string path in Directory.GetDirectories("Mods/Disabled"))
            {
                Directory.Move(path, "Mods/Enabled/" + Path.GetFileName(path));
            }
            foreach (DataGridViewRow row in mods.Rows)
            {
                row.Cells[0].Value = true;
            }
            Deploy(sender, e);
        }

        /// <summary>
        /// Moves every enabled folder to Disabled, unticks every row, then deploys so their files
        /// are removed from the game.
        /// </summary>
        private void DisableAll(object sender, EventArgs e)
        {
            foreach (string path in Directory.GetDirectories("Mods/Enabled"))
            {
                Directory.Move(path, "Mods/Disabled/" + Path.GetFileName(path));
            }
            foreach (DataGridViewRow row in mods.Rows)
            {
                row.Cells[0].Value = false;
            }
            Deploy(sender, e);
        }

        /// <summary>
        /// Matches an uppercase drive letter followed by ":" and a backslash.
        /// </summary>
        private static Regex DriveRegex() => new(@"[A-Z]:\\");
    }

    /// <summary>
    /// Shape of the package API response; Newtonsoft fills these public fields by matching their
    /// names to the JSON property names.
    /// </summary>
    public class Package
    {
        public Latest latest;
        public bool is_deprecated;
        public Listing[] community_listings;
    }

    public class Latest
    {
        public string download_url;
        public string version_number;
        /// <summary>
        /// Dependency entries in the same author-name-version form as folder names.
        /// </summary>
        public string[]? dependencies;
        /// <summary>
        /// Used as the folder name under Mods/Enabled, which Uninstall later rebuilds from grid
        /// cells as author-name-version.
        /// </summary>
        public string full_name;
    }

    public class Listing
    {
        /// <summary>
        /// Compared with "hard-bullet" to accept a package for this game.
        /// </summary>
        public string community;
    }
}
