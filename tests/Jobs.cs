/*
 * Each test builds its own fixture in the constructor and removes it in Dispose: a copy of the
 * sample packages served by Server, THUNDERSTORE_URL and MELONLOADER_URL pointing at that server,
 * a Steam key under the current user's registry, and the temporary folder as current directory.
 * These settings are process-wide and every test changes them, so the assembly attribute below
 * turns off parallel test runs. Tests start Form1, press its buttons or raise grid cell clicks,
 * and route every such call through Answer, whose timer answers the modal dialogs the program
 * opens and keeps each message box text. Assertions then read the grid rows, the Mods folders of
 * the working folder and the files placed in the game folder.
 */
using System.Diagnostics;
using System.Net;
using System.Reflection;
using HBModManager;
using Microsoft.Win32;
using Thunderstore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job of the program, driven through Form1 as Program starts it, against the Thunderstore stand-in serving the
// sample packages of stubs/ from a temporary folder, which is also the program's working folder and holds the game.
public class Jobs : IDisposable
{
    /// <summary>
    /// Mod page prefix; install tests append "Namespace/Name/" to it.
    /// </summary>
    const string Page = "https://hard-bullet.thunderstore.io/package/";
    const string Game = "C:/Games/steamapps/common/Hard Bullet";
    /// <summary>
    /// The test binaries' folder, which the fixture reads the packages, the Steam folder and
    /// HBModManagerInstaller.exe from.
    /// </summary>
    static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;
    readonly string previous = Environment.CurrentDirectory;
    /// <summary>
    /// A random name under the temp folder, so each test gets an empty working folder that Dispose
    /// deletes.
    /// </summary>
    readonly string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly HttpListener server;
    /// <summary>
    /// Texts of the message boxes that Answer closed, in the order they were shown.
    /// </summary>
    readonly List<string> messages = new();

    public Jobs()
    {
        // Tests publish new versions into this copy, so the packages in the output folder stay as
        // built.
        Copy(Path.Combine(Output, "packages"), Path.Combine(work, "packages"));
        Directory.CreateDirectory(Path.Combine(work, Game));
        server = Server.Start(Path.Combine(work, "packages"));
        // THUNDERSTORE_URL gets the server root without its trailing slash, while MELONLOADER_URL
        // gets a full file URL that the server matches by its last segment.
        Environment.SetEnvironmentVariable("THUNDERSTORE_URL", server.Prefixes.Single().TrimEnd('/'));
        Environment.SetEnvironmentVariable("MELONLOADER_URL", server.Prefixes.Single() + "MelonLoader.x64.zip");
        using (var steam = Registry.CurrentUser.CreateSubKey(@"Software\Valve\Steam"))
        {
            steam.SetValue("SteamPath", Path.Combine(Output, "Steam"));
        }
        // Set last, because the Copy above uses absolute paths while the tests' relative paths
        // such as "packages/..." and "Mods" must resolve inside work.
        Environment.CurrentDirectory = work;
    }

    public void Dispose()
    {
        // ToList takes a snapshot first, as disposing a form removes it from OpenForms while the
        // loop would still be walking it.
        foreach (var form in Application.OpenForms.Cast<Form>().ToList())
        {
            form.Dispose();
        }
        Environment.CurrentDirectory = previous;
        // With false, deleting a missing key does not throw, since
        // StartStopsWhenSteamOrTheGameIsMissing has already deleted it.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Valve\Steam", false);
        server.Stop();
        Directory.Delete(work, true);
    }

    static void Copy(string from, string to)
    {
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            // The part after from keeps its leading separator, so "packages" plus file
            // "packages/X-Y-1.0.0/a.dll" maps to to + "/X-Y-1.0.0/a.dll"; File.Copy is called
            // without overwrite and throws if that target exists.
            Directory.CreateDirectory(Path.GetDirectoryName(to + file.Substring(from.Length))!);
            File.Copy(file, to + file.Substring(from.Length));
        }
    }

    // Puts a package version on the stand-in, made from another one.
    void Publish(string from, string to) => Copy($"packages/{from}", $"packages/{to}");

    // Starts the program and installs Sample/Weapons with it, which brings Sample/Arena.
    Form1 Installed()
    {
        var form = Start();
        // The URL is typed into Form2 by Answer; the dependency Arena comes from Weapons'
        // manifest.
        Press(form, "install", Page + "Sample/Weapons/");
        return form;
    }

    /// <summary>
    /// Column 1 holds the mod name; Single throws when no row or more than one row has it.
    /// </summary>
    static DataGridViewRow Row(Form1 form, string name) => Grid(form).Rows.Cast<DataGridViewRow>().Single(row => (string)row.Cells[1].Value == name);

    // Runs the program's code and answers each modal dialog it opens: Form2 gets the URL typed and OK pressed,
    // or Cancel when there is no URL; a message box is closed and its text kept.
    void Answer(Action action, string? url = null)
    {
        // Relies on message boxes being managed forms of a nested MessageBoxForm type with a
        // private msgbox_text field; if either lookup fails, text is null and GetValue later
        // throws.
        var text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        // A WinForms timer ticks on the UI thread, including inside the nested message loop of a
        // modal dialog, so it can answer dialogs while action is still blocked in ShowDialog or
        // MessageBox.Show.
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            // Only modal, visible forms are answered, so Form1, shown modelessly, is left alone;
            // the snapshot is needed because closing a dialog changes OpenForms.
            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal && form.Visible).ToList())
            {
                if (dialog is Form2)
                {
                    // Both buttons carry a DialogResult set in the designer, so a click ends
                    // ShowDialog with OK or Cancel; with a null url the dialog is cancelled.
                    dialog.Controls["url"].Text = url;
                    ((Button)(url == null ? dialog.CancelButton : dialog.AcceptButton)).PerformClick();
                }
                else
                {
                    messages.Add((string)text.GetValue(dialog));
                    dialog.Close();
                }
            }
        };
        // The timer starts before action so dialogs opened inside it are answered, and DoEvents
        // then handles messages still queued; the using stops the timer on return, so later
        // dialogs go unanswered.
        timer.Start();
        action();
        Application.DoEvents();
    }

    Form1 Start()
    {
        var form = new Form1();
        // The startup work the tests check, such as the update check, the Steam lookup and the
        // MelonLoader install, happens during Show and may open message boxes.
        Answer(form.Show);
        return form;
    }

    /// <summary>
    /// Controls[string] looks a control up by its Name, which is why tests use names such as
    /// "install" and "mods".
    /// </summary>
    static DataGridView Grid(Form1 form) => (DataGridView)form.Controls["mods"];

    /// <summary>
    /// Joins the cell values with spaces, so an empty Update cell gives a double space, as in "True
    /// Weapons Sample 1.0.0  Uninstall"; this shows columns 0 enabled, 1 name, 3 version, 4 update,
    /// 5 uninstall.
    /// </summary>
    static string[] Rows(Form1 form) => Grid(form).Rows.Cast<DataGridViewRow>().Select(row => string.Join(" ", row.Cells.Cast<DataGridViewCell>().Select(cell => cell.Value))).ToArray();

    void Press(Form1 form, string button, string? url = null) => Answer(((Button)form.Controls[button]).PerformClick, url);

    /// <summary>
    /// Calls the grid's protected OnCellContentClick by reflection to raise CellContentClick as a
    /// user's click would, for the row found by name.
    /// </summary>
    void ClickCell(Form1 form, int column, string name) => Answer(() => typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Grid(form), new object[] { new DataGridViewCellEventArgs(column, Row(form, name).Index) }));

    static string[] Files(string folder) => Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(file => file.Substring(folder.Length + 1)).OrderBy(file => file).ToArray();

    /// <summary>
    /// Keeps only what mods place in the game, leaving the MelonLoader files out.
    /// </summary>
    static string[] Deployed() => Files(Game).Where(file => file.StartsWith("Mods/") || file.StartsWith("UserData/")).ToArray();

    static string[] Folders(string folder) => Directory.GetDirectories(folder).Select(Path.GetFileName).ToArray();

    [Fact]
    public void SelfUpdateStartsTheInstallerOfANewerVersion()
    {
        Publish("drarovio-HBModManager-1.2.3", "drarovio-HBModManager-1.2.4");
        File.Copy(Path.Combine(Output, "HBModManagerInstaller.exe"), "packages/drarovio-HBModManager-1.2.4/HBModManagerInstaller.exe");
        Start();
        Assert.StartsWith("There is an update available", messages.Single());
        Assert.True(SpinWait.SpinUntil(() => File.Exists("HBModManagerInstaller.log") && File.ReadAllText("HBModManagerInstaller.log") == "HBModManagerInstaller stand-in started", TimeSpan.FromSeconds(20)));
    }

    [Fact]
    public void FindsTheGameInASteamLibrary()
    {
        var form = Start();
        // Start creates Mods/Enabled and Mods/Disabled in the working folder; the sort is needed
        // because GetDirectories gives no set order.
        Assert.Equal(new[] { "Disabled", "Enabled" }, Folders("Mods").OrderBy(folder => folder));
        Assert.Equal(Game, typeof(Form1).GetField("game", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
        Assert.Empty(messages);
    }

    [Fact]
    public void StartStopsWhenSteamOrTheGameIsMissing()
    {
        // Missing game first, then missing Steam key, which gives the two messages in that order.
        Directory.Delete(Game, true);
        Start();
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Valve\Steam");
        Start();
        Assert.Equal(new[] { "Hard Bullet is not installed", "Steam is not installed" }, messages);
    }

    [Fact]
    public void InstallsMelonLoader()
    {
        Start();
        Assert.Equal(new[] { "MelonLoader/MelonLoader.dll", "version.dll" }, Files(Game));
        Assert.Equal("0.5.4", FileVersionInfo.GetVersionInfo(Game + "/MelonLoader/MelonLoader.dll").ProductVersion);
        Assert.True(Directory.Exists(Game + "/Mods") && Directory.Exists(Game + "/UserData"));
    }

    [Fact]
    public void MelonLoaderIsReplacedOnlyWhenItIsNotVersion054()
    {
        Start();
        // With version.dll gone and MelonLoader.dll still at 0.5.4, nothing is reinstalled; once
        // the DLL is overwritten with text it has no version, and the next start reinstalls it.
        File.Delete(Game + "/version.dll");
        Start();
        Assert.False(File.Exists(Game + "/version.dll"));
        File.WriteAllText(Game + "/MelonLoader/MelonLoader.dll", "an older MelonLoader");
        Start();
        Assert.Equal("0.5.4", FileVersionInfo.GetVersionInfo(Game + "/MelonLoader/MelonLoader.dll").ProductVersion);
    }

    [Fact]
    public void ListsInstalledModsAndUninstallsDeprecatedOnes()
    {
        Installed();
        // OldGuns is deprecated, Weapons gets a newer version and Arena's UserData files are
        // wiped; after restart the expected rows show Arena not enabled and Weapons offering
        // Update, and OldGuns is removed.
        Copy("packages/Sample-OldGuns-1.0.0", "Mods/Disabled/Sample-OldGuns-1.0.0");
        Publish("Sample-Weapons-1.0.0", "Sample-Weapons-1.1.0");
        Directory.Delete(Game + "/UserData", true);
        Directory.CreateDirectory(Game + "/UserData");
        var form = Start();
        Assert.Equal(new[] { "False Arena Sample 1.0.0  Uninstall", "True Weapons Sample 1.0.0 Update Uninstall" }, Rows(form).OrderBy(row => row));
        Assert.Empty(Folders("Mods/Disabled"));
    }

    [Fact]
    public void InstallsAModWithItsDependency()
    {
        var form = Installed();
        Assert.Equal(new[] { "True Arena Sample 1.0.0  Uninstall", "True Weapons Sample 1.0.0  Uninstall" }, Rows(form));
        Assert.Equal(new[] { "Sample-Arena-1.0.0", "Sample-Weapons-1.0.0" }, Folders("Mods/Enabled").OrderBy(folder => folder));
        // Weapons deploys a DLL into Mods, and Arena deploys its map and NPC files into UserData.
        Assert.Equal(new[] { "Mods/Weapons.dll", "UserData/CustomMaps/Arena.hbm", "UserData/CustomNPCs/Arena.npc" }, Deployed());
        Assert.Empty(messages);
    }

    [Fact]
    public void InstallRefusesWhatItCannotInstall()
    {
        var form = Installed();
        // With no URL, Form2 is cancelled and no message is added, so the six expected messages
        // match the six URLs below, in order.
        Press(form, "install");
        foreach (var url in new[] { "https://example.com/Sample/Weapons/", "LavaGang/MelonLoader/", "Sample/Nothing/", "Sample/OtherGame/", "Sample/OldGuns/", "Sample/Arena/" })
        {
            Press(form, "install", url.StartsWith("https") ? url : Page + url);
        }
        Assert.Equal(new[] { "Not a mod URL", "You do not need to install MelonLoader", "That mod doesn't exist", "This mod is not made for Hard Bullet", "This mod is deprecated and no longer works", "This mod is already installed" }, messages);
        Assert.Equal(2, Rows(form).Length);
        Assert.Equal(2, Folders("Mods/Enabled").Length);
    }

    [Fact]
    public void RedeployCopiesEnabledFilesAndRemovesDisabledOnes()
    {
        var form = Installed();
        // A disabled mod's DLL is left in the game, and an enabled mod's DLL is removed, before
        // redeploying.
        Copy("packages/Sample-OldGuns-1.0.0", "Mods/Disabled/Sample-OldGuns-1.0.0");
        File.Copy("packages/Sample-OldGuns-1.0.0/OldGuns.dll", Game + "/Mods/OldGuns.dll");
        File.Delete(Game + "/Mods/Weapons.dll");
        Press(form, "redeploy");
        Assert.Equal(new[] { "Mods/Weapons.dll", "UserData/CustomMaps/Arena.hbm", "UserData/CustomNPCs/Arena.npc" }, Deployed());
    }

    [Fact]
    public void TheEnabledTickDisablesAndEnablesAMod()
    {
        var form = Installed();
        // Column 0 is the enabled tick; each click moves the mod's folder between Enabled and
        // Disabled and changes what is deployed.
        ClickCell(form, 0, "Weapons");
        Assert.Equal(new[] { "Sample-Weapons-1.0.0" }, Folders("Mods/Disabled"));
        Assert.Equal(false, Row(form, "Weapons").Cells[0].Value);
        Assert.DoesNotContain("Mods/Weapons.dll", Deployed());
        ClickCell(form, 0, "Weapons");
        Assert.Empty(Folders("Mods/Disabled"));
        Assert.Contains("Mods/Weapons.dll", Deployed());
    }

    [Fact]
    public void UpdatesOneMod()
    {
        Installed();
        Publish("Sample-Weapons-1.0.0", "Sample-Weapons-1.1.0");
        var form = Start();
        // Weapons is disabled first and then updated through column 4; the expected result has it
        // enabled at 1.1.0.
        ClickCell(form, 0, "Weapons");
        ClickCell(form, 4, "Weapons");
        Assert.Equal(new[] { "True Arena Sample 1.0.0  Uninstall", "True Weapons Sample 1.1.0  Uninstall" }, Rows(form).OrderBy(row => row));
        Assert.Equal(new[] { "Sample-Arena-1.0.0", "Sample-Weapons-1.1.0" }, Folders("Mods/Enabled").OrderBy(folder => folder));
    }

    [Fact]
    public void UpdatesAllMods()
    {
        Installed();
        Publish("Sample-Weapons-1.0.0", "Sample-Weapons-1.1.0");
        Publish("Sample-Arena-1.0.0", "Sample-Arena-1.1.0");
        var form = Start();
        Press(form, "updateAll");
        Assert.Equal(new[] { "True Arena Sample 1.1.0  Uninstall", "True Weapons Sample 1.1.0  Uninstall" }, Rows(form).OrderBy(row => row));
        Assert.Equal(new[] { "Sample-Arena-1.1.0", "Sample-Weapons-1.1.0" }, Folders("Mods/Enabled").OrderBy(folder => folder));
    }

    [Fact]
    public void UninstallsOneMod()
    {
        var form = Installed();
        // Column 5 uninstalls only Weapons; Arena stays although it came in as Weapons'
        // dependency.
        ClickCell(form, 5, "Weapons");
        Assert.Equal(new[] { "True Arena Sample 1.0.0  Uninstall" }, Rows(form));
        Assert.Equal(new[] { "Sample-Arena-1.0.0" }, Folders("Mods/Enabled").Concat(Folders("Mods/Disabled")));
        Assert.Equal(new[] { "UserData/CustomMaps/Arena.hbm", "UserData/CustomNPCs/Arena.npc" }, Deployed());
    }

    [Fact]
    public void UninstallsAllMods()
    {
        var form = Installed();
        Press(form, "uninstallAll");
        Assert.Empty(Rows(form));
        Assert.Empty(Folders("Mods/Enabled").Concat(Folders("Mods/Disabled")));
        Assert.Empty(Deployed());
    }

    [Fact]
    public void DisablesAndEnablesAllMods()
    {
        var form = Installed();
        Press(form, "disableAll");
        Assert.Equal(2, Folders("Mods/Disabled").Length);
        Assert.Empty(Deployed());
        Assert.All(Grid(form).Rows.Cast<DataGridViewRow>(), row => Assert.Equal(false, row.Cells[0].Value));
        Press(form, "enableAll");
        Assert.Equal(2, Folders("Mods/Enabled").Length);
        // The three files of the two sample mods are deployed again.
        Assert.Equal(3, Deployed().Length);
        Assert.All(Grid(form).Rows.Cast<DataGridViewRow>(), row => Assert.Equal(true, row.Cells[0].Value));
    }
}
