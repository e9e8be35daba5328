using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace jalvaNex.Tests
{
    /// <summary>Starts the game as Program.Main does, in a fresh working folder, with a key script.</summary>
    static class GameRun
    {
        public class Result
        {
            public string Output;   // what the game printed
            public string Left;     // key-script input left unread when Run() returned
            public string Folder;   // the working folder (conf/, rep/)
        }

        /// <summary>A private field of a running game's object, or null when the object is null.</summary>
        public static object Field(object o, string name) =>
            o?.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>A working folder holding the data files shipped beside the program.</summary>
        public static string NewFolder(string def = "3\n0\n1\n")
        {
            string dir = Path.Combine(Path.GetTempPath(), "jalvaNex_" + Guid.NewGuid().ToString("N"));
            foreach (string sub in new[] { "conf", "rep/auto" })
            {
                Directory.CreateDirectory(Path.Combine(dir, sub));
                string from = Path.Combine(AppContext.BaseDirectory, sub);
                if (Directory.Exists(from))
                    foreach (string f in Directory.GetFiles(from))
                        File.Copy(f, Path.Combine(dir, sub, Path.GetFileName(f)));
            }
            File.WriteAllText(Path.Combine(dir, "conf/def.txt"), def);
            return dir;
        }

        public static Result Play(string keys, string def = "3\n0\n1\n", string folder = null)
        {
            MethodInfo main = typeof(Game1).Assembly.EntryPoint;
            return With(keys, folder ?? NewFolder(def), () => main.Invoke(null, new object[] { new string[0] }));
        }

        /// <summary>Runs start in the folder with the keys as standard input, printing captured.</summary>
        public static Result With(string keys, string folder, Action start) =>
            With(new StringReader(keys), folder, start);

        public static Result With(TextReader input, string folder, Action start)
        {
            string cwd = Directory.GetCurrentDirectory();
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Directory.SetCurrentDirectory(folder);
                Console.SetIn(input);
                Console.SetOut(output);
                start();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
                Directory.SetCurrentDirectory(cwd);
            }
            return new Result { Output = output.ToString(), Left = input.ReadToEnd(), Folder = folder };
        }
    }
}
