using System.Diagnostics;
using System.Web.Script.Serialization;

namespace CysaRix.Tests.Helpers
{
    /// <summary>
    /// A page's scripts run as the browser runs them, in node: in the order given, in one context whose global is also
    /// "window"; a script that throws (at what node lacks, such as a document) does not stop the next.
    /// </summary>
    public static class PageScripts
    {
        /// <summary>Runs the scripts; gives what they print (console.log).</summary>
        public static string Run(params string[] scripts)
        {
            ProcessStartInfo info = new ProcessStartInfo("node", "-e \"const vm = require('vm'), context = { console: console }; context.window = context; vm.createContext(context); "
                + "JSON.parse(require('fs').readFileSync(0, 'utf8')).forEach(s => { try { vm.runInContext(s, context); } catch (e) { } });\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process node = Process.Start(info))
            {
                node.StandardInput.Write(new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(scripts));
                node.StandardInput.Close();
                string output = node.StandardOutput.ReadToEnd();
                node.WaitForExit();
                return output.Trim();
            }
        }
    }
}
