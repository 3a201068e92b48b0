/*
 * Exercises the extractor against sample archives in the data folder beside the test binaries,
 * covering StalkerDB directly, FileExtractor, the command line and both windows. The windows'
 * private controls and handlers are reached through reflection. Each test writes to its own random
 * folder under the temp path, which Dispose deletes only if it exists. The window tests call
 * handlers in the order a user would, loading a folder before selecting or extracting.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Stalker_Mod_Manager;
using Xunit;

// The windows are driven from one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ExtractorTests : IDisposable
{
    // The archives in data/ were packed from three files: config\system.ltx (LZO),
    // config\ui\readme.txt and textures\a.dds (stored); cs/patches/patch.db replaces the readme.
    static readonly string SystemLtx = string.Concat(Enumerable.Range(0, 40).Select(i => "[section" + i % 3 + "]\nkey = value\n"));
    const string PatchedReadme = "patched readme: this text stands in for the base archive's readme, as a patch archive does.\n";

    /// <summary>
    /// Only a path: nothing creates it in advance, so tests can check that a refused extraction
    /// left it absent.
    /// </summary>
    readonly string output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public void Dispose()
    {
        if (Directory.Exists(output))
            Directory.Delete(output, true);
    }

    static string Data(string folder)
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", folder);
    }

    static T Field<T>(object form, string name)
    {
        // GetField returns null for a wrong name, so a misspelt field fails here with a
        // NullReferenceException.
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    static void Call(object target, string name, params object[] args)
    {
        // A Type target means a static method on that type, invoked with no instance.
        var type = target as Type ?? target.GetType();
        try {
            type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target is Type ? null : target, args);
        } catch (TargetInvocationException e) {
            // Rethrows the method's own exception, so Assert.Throws sees its real type rather than
            // the reflection wrapper.
            throw e.InnerException;
        }
    }

    static string Read(StalkerDB db, string name)
    {
        using (var reader = new StreamReader(db.OpenRead(name)))
            return reader.ReadToEnd();
    }

    static StalkerExtractor2.MainForm LoadExtractorWindow(string folder)
    {
        var form = new StalkerExtractor2.MainForm();
        Field<TextBox>(form, "directoryTextBox").Text = Data(folder);
        // Runs the load handler as a click would, with the form as sender.
        Call(form, "loadButton_Click", form, EventArgs.Empty);
        return form;
    }

    [Fact]
    public void ExtractorWindowLoadsFolderIntoTreeAndExtractsFolderNode()
    {
        using (var form = LoadExtractorWindow("cs"))
        {
            var nodes = Field<TreeView>(form, "treeView").Nodes;
            // Only the two top-level folders sit at the root.
            Assert.Equal(new[] { "config", "textures" }, nodes.Cast<TreeNode>().Select(n => n.Text));
            var config = nodes[0];
            // The expected order puts the ui folder ahead of the file system.ltx.
            Assert.Equal(new[] { "ui", "system.ltx" }, config.Nodes.Cast<TreeNode>().Select(n => n.Text));

            // An older, longer file in the way is replaced, not overwritten in part.
            Directory.CreateDirectory(Path.Combine(output, "config"));
            File.WriteAllText(Path.Combine(output, "config", "system.ltx"), SystemLtx + SystemLtx);
            // Only the config node is extracted, so no textures folder may appear.
            Call(form, "Extract", output, config);

            Assert.Equal(SystemLtx, File.ReadAllText(Path.Combine(output, "config", "system.ltx")));
            // The readme must come from the patch archive, not the base archive.
            Assert.Equal(PatchedReadme, File.ReadAllText(Path.Combine(output, "config", "ui", "readme.txt")));
            Assert.False(Directory.Exists(Path.Combine(output, "textures")));
        }
    }

    [Fact]
    public void ExtractorWindowReplacesTreeOnLoadAndSkipsEntriesOutsideOutputFolder()
    {
        using (var form = LoadExtractorWindow("cs"))
        {
            // The selection goes with the old tree, and so does the Extract button.
            Field<TreeView>(form, "treeView").SelectedNode = Field<TreeView>(form, "treeView").Nodes[0];
            // The handler is called directly, so null stands in for its event args.
            Call(form, "treeView_AfterSelect", form, null);
            Assert.True(Field<Button>(form, "extractButton").Enabled);
            Field<TextBox>(form, "directoryTextBox").Text = Data("outside");
            Call(form, "loadButton_Click", form, EventArgs.Empty);
            var nodes = Field<TreeView>(form, "treeView").Nodes;
            // The outside archive holds a single entry whose path starts with .., which becomes
            // the only top node.
            Assert.Equal(new[] { ".." }, nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.False(Field<Button>(form, "extractButton").Enabled);

            var inner = Path.Combine(output, "inner");
            // Extracting into output/inner must not let .. reach output/config.
            Call(form, "Extract", inner, nodes[0]);

            Assert.False(Directory.Exists(Path.Combine(output, "config")));
        }
    }

    [Fact]
    public void CommandLineWritesFile()
    {
        // Runs the real entry point end to end.
        Extractor.Main(new[] { "-db", Data("cs"), "-type", "CS", "-out", output, "-file", "config\\system.ltx" });

        Assert.Equal(SystemLtx, File.ReadAllText(Path.Combine(output, "config", "system.ltx")));
    }

    [Fact]
    public void CommandLineRefusesInvalidType()
    {
        // ExtractFile is private and static; Call unwraps its exception so the type and the quoted
        // value can be checked.
        var e = Assert.Throws<ArgumentException>(() => Call(typeof(Extractor), "ExtractFile", Data("cs"), "cop", output, "config\\system.ltx"));
        Assert.Contains("'cop'", e.Message);
    }

    [Fact]
    public void ModManagerListsFilteredFilesAndExtractsSelected()
    {
        using (var form = new Stalker_Mod_Manager.MainForm())
        {
            Field<TextBox>(form, "_databasePath").Text = Data("cs");
            Field<TextBox>(form, "_filter").Text = "UI\\";
            Call(form, "OnUpdate");
            var list = Field<ListBox>(form, "_fileView");
            Assert.Equal(new object[] { "config\\ui\\readme.txt" }, list.Items.Cast<object>());

            list.SetSelected(0, true);
            Field<TextBox>(form, "_outputPath").Text = output;
            Call(form, "OnExtract");

            Assert.Equal(PatchedReadme, File.ReadAllText(Path.Combine(output, "config", "ui", "readme.txt")));
        }
    }

    [Fact]
    public void ArchiveListsFilesOnlyAndReadsLzoStoredAndPatchedEntries()
    {
        var db = new StalkerDB(Data("cs"), StalkerDB.Type.CS);

        // Folder entries are left out, and the order follows where each file first appeared across
        // the archives.
        Assert.Equal(new[] { "config\\system.ltx", "config\\ui\\readme.txt", "textures\\a.dds" }, db.GetFiles());
        Assert.Equal(SystemLtx, Read(db, "config\\system.ltx"));
        Assert.Equal("DDS texture", Read(db, "textures\\a.dds"));
        // An upper-case name checks that lookup ignores case and still returns the patched text.
        Assert.Equal(PatchedReadme, Read(db, "CONFIG\\UI\\README.TXT"));
        Assert.Throws<FileNotFoundException>(() => db.OpenRead("config\\missing.ltx"));
    }

    [Fact]
    public void MissingPatchesFolderIsReportedAsSuch()
    {
        // An empty folder with no patches subfolder.
        Directory.CreateDirectory(output);

        var e = Assert.Throws<DirectoryNotFoundException>(() => new StalkerDB(output, StalkerDB.Type.CS));
        Assert.EndsWith("patches'.", e.Message);
    }

    [Fact]
    public void FileExtractorRefusesEntryOutsideOutputFolder()
    {
        var db = new StalkerDB(Data("outside"), StalkerDB.Type.CS);

        // The entry is refused with an IOException, and nothing is created, not even output
        // itself.
        Assert.Throws<IOException>(() => FileExtractor.Extract(db, db.GetFiles().Single(), Path.Combine(output, "inner")));
        Assert.False(Directory.Exists(output));
    }

    [Theory]
    [InlineData("soc_en", StalkerDB.Type.SoC_en, StalkerDB.Type.SoC_ru)]
    [InlineData("soc_ru", StalkerDB.Type.SoC_ru, StalkerDB.Type.SoC_en)]
    public void SocArchiveReadsWithItsEditionOnly(string folder, StalkerDB.Type edition, StalkerDB.Type other)
    {
        var db = new StalkerDB(Data(folder), edition);

        Assert.Equal(3, db.GetFiles().Count());
        Assert.Equal(SystemLtx, Read(db, "config\\system.ltx"));
        // Any exception type is accepted, since a wrong key can fail at different decoding steps.
        Assert.ThrowsAny<Exception>(() => new StalkerDB(Data(folder), other));
        Assert.ThrowsAny<Exception>(() => new StalkerDB(Data(folder), StalkerDB.Type.CS));
    }
}
