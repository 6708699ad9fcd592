namespace AldaTec.Host
{
    using System;
    using System.IO;
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string root = args[0];
            Directory.CreateDirectory(Path.Combine(root, "bin"));
            foreach (var f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll")) File.Copy(f, Path.Combine(root, "bin", Path.GetFileName(f)), true);
            File.Copy(typeof(Program).Assembly.Location, Path.Combine(root, "bin", "AldaTec.Host.exe"), true);
            var s = new WebServer(18080, root);
            s.Start();
            Console.WriteLine("listening");
            System.Threading.Thread.Sleep(-1);
            return 0;
        }
    }
}
