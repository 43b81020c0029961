// Stand-in for Windows Installer (msiexec.exe). It knows one command, "/X {code} /qn": it deletes the
// product's registration, HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{code}, and exits 0,
// or exits 1605 (unknown product) when no such product is registered. Nothing is installed or removed on disk.
using System;
using Microsoft.Win32;

namespace Msiexec
{
    static class Program
    {
        private const int ERROR_UNKNOWN_PRODUCT = 1605;
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        static int Main(string[] args)
        {
            int remove = Array.FindIndex(args, a => a.Equals("/X", StringComparison.OrdinalIgnoreCase));
            if (remove < 0 || remove + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: msiexec /X {product-code} /qn");
                return 1639;
            }
            string productCode = args[remove + 1];
            using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey + productCode))
            {
                if (key == null)
                {
                    return ERROR_UNKNOWN_PRODUCT;
                }
            }
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + productCode);
            return 0;
        }
    }
}
