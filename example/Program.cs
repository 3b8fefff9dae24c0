/*
 * Runs the library end to end against the folders that Settings.pp names. Shipped parameters for
 * one family, probe and application are read through ResourceMsgImp and through the native
 * library, then the application is switched and read again. A user flow map is then edited, saved
 * and read back, first plainly and then under the Mcfi mode suffix.
 */
using System;
using System.IO;
using Alsaren.DataManager.Process;
using Alsaren.ImagePPs;
using Alsaren.ImagePPs.Process;

namespace Alsaren.ImagePP.Example
{
    /// <summary>
    /// Reads shipped parameters, edits and saves a user map, and reads a mode override, printing
    /// each value.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // Settings.pp names its folders relative to the program's folder.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);

            var shipped = new ResourceMsgImp("Linear", "L12", "Abdomen");
            // CreateCache comes before the first read, and again after each switch, as the tests
            // also do.
            shipped.CreateCache();
            Console.WriteLine("Shipped Gain.Value for Linear/L12/Abdomen: {0}", shipped.GetValue("Gain", "Value", 0));
            using (var native = new ImagePPNative())
            {
                native.Initial("Linear", "L12", "Abdomen");
                Console.WriteLine("Native Gain.Value for Linear/L12/Abdomen: {0}", native.GetValue("Gain", "Value", 0));
            }
            shipped.UpdateApp("Cardiac");
            shipped.CreateCache();
            Console.WriteLine("Shipped Gain.Value for Linear/L12/Cardiac: {0}", shipped.GetValue("Gain", "Value", 0));

            var user = new ImagePpUser();
            user.Initial();
            Console.WriteLine("User Flow.Gain: {0}", user.GetValue("Flow", "Gain", 0));
            user.SetParameter(UserDefineMapTypes.FlowMap, "Flow", "Gain", "18");
            user.SaveFile(UserDefineMapTypes.FlowMap);

            // A second instance reads the map from disk, so the printed value shows what SaveFile
            // wrote.
            var saved = new ImagePpUser();
            saved.Initial();
            Console.WriteLine("User Flow.Gain after saving: {0}", saved.GetValue("Flow", "Gain", 0));
            Console.WriteLine("User Flow.Gain in Mcfi mode: {0}", saved.GetValue("Flow", ImagePPEx.GetModeSuffix("Mcfi"), "Gain", 0));
        }
    }
}
