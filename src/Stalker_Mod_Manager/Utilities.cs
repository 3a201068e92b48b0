/*
 * Provides a fold over untyped sequences, a single-file extractor and the program entry point.
 * With no arguments the entry point runs the GUI form. Otherwise it parses -db, -type, -out and
 * -file into locals through StringAction callbacks, maps the type string to StalkerDB.Type and
 * extracts one file through FileExtractor. Parse errors show the usage text and extraction errors
 * show their message, both in message boxes.
 */
using System;
using System.Collections;
using System.IO;
using Nemerle.Utility;

namespace Stalker_Mod_Manager
{
    internal static class IEnumerableExtension
    {
        /// <summary>
        /// Calls f(item, acc) for each item in order and feeds the result back as the new
        /// accumulator. With items 1, 2, 3, an acc of 0 and addition it returns 6, and an empty
        /// sequence returns acc unchanged.
        /// </summary>
        public static T Fold<T>(this IEnumerable e, T acc, Nemerle.Builtins.Function<object, T, T> f)
        {
            var enumerator = e.GetEnumerator();
            while (enumerator.MoveNext())
                acc = f.apply(enumerator.Current, acc);
            return acc;
        }
    }

    internal static class FileExtractor
    {
        public static void Extract(StalkerDB db, string file, string outputDir)
        {
            using (var stream = db.OpenRead(file))
            {
                // An empty stream writes nothing, not even an empty file.
                if (stream.Length != 0)
                {
                    var outputFile = Path.Combine(outputDir, file);
                    // Unlike the form's extractor, a path that leaves the output folder is an
                    // error here, not a silent skip.
                    if (!IsInsideFolder(outputDir, outputFile))
                        throw new IOException("The file '" + file + "' lies outside the output folder.");
                    Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                    using (var outStream = File.Create(outputFile))
                    {
                        // The whole file is held in memory, and the checked cast throws
                        // OverflowException for streams over int.MaxValue bytes.
                        var buf = new byte[checked((int)stream.Length)];
                        int read = 0, r;
                        // Read may return fewer bytes than asked, so the loop continues until the
                        // buffer is full or Read returns 0. Only the bytes actually read are
                        // written.
                        while (read < buf.Length && (r = stream.Read(buf, read, buf.Length - read)) > 0)
                            read += r;
                        outStream.Write(buf, 0, read);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same containment test as the form: full paths compared case-insensitively
        /// against the output folder plus a trailing separator.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
    
    internal static class Extractor
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length == 0) {
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.Run(new StalkerExtractor2.MainForm());
            } else {
                // CLI parsing
                string dbPath = "", dbType = "", outPath = "", filePath = "";
                bool error = false;

                var opts = NArray.ToList(new Getopt.CliOption[] {
                    new Getopt.CliOption.PreHelp("", "extractor -db \"path\" -type type -out \"path\" -file \"path\"\r\n"),
                    new Getopt.CliOption.String("-db", "Database folder path.", new StringAction(s => dbPath = s)),
                    new Getopt.CliOption.String("-type", "Database type. One of: cs, soc_en, soc_ru.", new StringAction(s => dbType = s)),
                    new Getopt.CliOption.String("-out", "Output folder path.", new StringAction(s => outPath = s)),
                    new Getopt.CliOption.String("-file", "Path relative to game data root for the file to extract.", new StringAction(s => filePath = s)) });

                // Any problem reported through the callback sets error, which shows the usage text
                // instead of extracting.
                Getopt.Parse(new StringAction(s => error = true), opts, NArray.ToList(args));

                if (error) {
                    System.Windows.Forms.MessageBox.Show(Getopt.Usage(opts), "Command line help");
                } else {
                    try {
                        // Lower-casing makes "CS" or "SoC_EN" valid; an omitted -type stays empty
                        // and is rejected in ExtractFile.
                        ExtractFile(dbPath, dbType.ToLower(), outPath, filePath);
                    } catch (Exception e) {
                        System.Windows.Forms.MessageBox.Show(e.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
            }
        }
        
        private static void ExtractFile(string dbPath, string dbType, string outPath, string filePath)
        {
            StalkerDB.Type type;
            switch (dbType) {
                case "cs":     type = StalkerDB.Type.CS; break;
                case "soc_en": type = StalkerDB.Type.SoC_en; break;
                case "soc_ru": type = StalkerDB.Type.SoC_ru; break;
                default:       throw new ArgumentException("Invalid database type '" + dbType + "'.");
            }
        
            FileExtractor.Extract(new StalkerDB(dbPath, type), filePath, outPath);
        }

        /// <summary>
        /// Adapts a C# Action&lt;string&gt; to the Nemerle function type that Getopt takes for
        /// option handlers.
        /// </summary>
        private sealed class StringAction : Nemerle.Builtins.FunctionVoid<string>
        {
            private readonly Action<string> action;

            public StringAction(Action<string> action)
            {
                this.action = action;
            }

            public override void apply_void(string value)
            {
                action(value);
            }
        }
    }
}
