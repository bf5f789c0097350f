// The start command: dotnet run --project stubs/AndroidHost -- [--data DIR] [--size WxH]
using System;
using System.IO;

namespace WelvaZo.AndroidHost
{
    /// <summary>
    /// Reads --data DIR and --size WxH pairs (defaults: a temp folder, 1080x1920), then launches a
    /// PhoneHost and runs it on commands from standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] aArgs)
        {
            string lDataDir = Path.Combine(Path.GetTempPath(), "welvazo-data");
            int lWidth = 1080, lHeight = 1920;
            for (int i = 0; i < aArgs.Length; i += 2)
            {
                if (i + 1 == aArgs.Length)
                {
                    return Usage();
                }
                if (aArgs[i] == "--data")
                {
                    lDataDir = Path.GetFullPath(aArgs[i + 1]);
                }
                else if (aArgs[i] == "--size")
                {
                    string[] lSize = aArgs[i + 1].Split('x');
                    lWidth = int.Parse(lSize[0]);
                    lHeight = int.Parse(lSize[1]);
                }
                else
                {
                    return Usage();
                }
            }
            PhoneHost lHost = new PhoneHost(lDataDir, lWidth, lHeight, Console.Out);
            lHost.Launch();
            lHost.Run(Console.In);
            // Closing the app ends its process, as on a phone, whatever threads the app still runs.
            Environment.Exit(0);
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: AndroidHost [--data DIR] [--size WxH]");
            return 2;
        }
    }
}
