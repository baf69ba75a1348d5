using System;
using System.Reflection;
using System.Windows.Forms;

namespace RallaTro.Desktop
{
    static class Program
    {
        /// <summary>
        /// The program's start: fMain checks its files in its constructor and runs only when they are there.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Device classes are loaded with Assembly.Load(class name); in this single exe every
            // such name resolves to the program's own assembly.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveOwnAssembly;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            fMain main = new fMain(args);
            if (main.CanStart)
                Application.Run(main);
        }

        internal static Assembly ResolveOwnAssembly(object sender, ResolveEventArgs e)
        {
            Assembly own = typeof(Program).Assembly;
            return own.GetType(new AssemblyName(e.Name).Name) != null ? own : null;
        }
    }
}
