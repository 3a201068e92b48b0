// Stand-in for Nemerle's library (Nemerle.dll), which no registry serves: only the members that
// the extractor's command line calls, written from those calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Nemerle.Builtins
{
    public abstract class Function<P1, P2, R>
    {
        public abstract R apply(P1 p1, P2 p2);
    }

    public abstract class FunctionVoid<P1>
    {
        public abstract void apply_void(P1 p1);
    }
}

namespace Nemerle.Core
{
    public sealed class list<T> : ReadOnlyCollection<T>
    {
        public list(IList<T> items) : base(items) { }
    }
}

namespace Nemerle.Utility
{
    using Nemerle.Builtins;
    using Nemerle.Core;

    public static class NArray
    {
        public static list<T> ToList<T>(T[] array)
        {
            return new list<T>((T[])array.Clone());
        }
    }

    public static class Getopt
    {
        public abstract class CliOption
        {
            public readonly string Name, Help;

            protected CliOption(string name, string help)
            {
                Name = name;
                Help = help;
            }

            /// <summary>Text that the usage shows before the options.</summary>
            public sealed class PreHelp : CliOption
            {
                public PreHelp(string name, string help) : base(name, help) { }
            }

            /// <summary>An option followed by a value, which is handed to the action.</summary>
            public sealed class String : CliOption
            {
                public readonly FunctionVoid<string> Action;

                public String(string name, string help, FunctionVoid<string> action) : base(name, help)
                {
                    Action = action;
                }
            }
        }

        /// <summary>
        /// Hands each option's value to its action; an unknown argument or a missing value goes to
        /// the error callback.
        /// </summary>
        public static void Parse(FunctionVoid<string> error, list<CliOption> options, list<string> args)
        {
            for (int i = 0; i < args.Count; i++)
            {
                CliOption.String option = null;
                foreach (var candidate in options)
                    if (candidate is CliOption.String && candidate.Name == args[i])
                        option = (CliOption.String)candidate;
                if (option == null)
                    error.apply_void("unknown option: " + args[i]);
                else if (i + 1 == args.Count)
                    error.apply_void("option " + args[i] + " needs a value");
                else
                    option.Action.apply_void(args[++i]);
            }
        }

        public static string Usage(list<CliOption> options)
        {
            var text = new StringBuilder();
            foreach (var option in options)
                if (option is CliOption.PreHelp)
                    text.Append(option.Help);
            foreach (var option in options)
                if (option is CliOption.String)
                    text.AppendFormat("  {0,-8}{1}\r\n", option.Name, option.Help);
            return text.ToString();
        }
    }
}
