using OddishClientLib;
using OddishClientLib.DigitalSignature;
using System;

namespace SignFolder
{
    /// <summary>
    /// Signs every .exe and .dll of the folder given as the argument; the cache and the packer log
    /// go to the working directory.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            LogToFile.Start();
            DigitalSignatureManager.Init();
            var isSigned = DigitalSignatureManager.SignForDirectorySync(args[0]);
            LogToFile.ShutDown();
            Console.WriteLine(isSigned ? "signed" : "signing failed");
            return isSigned ? 0 : 1;
        }
    }
}
