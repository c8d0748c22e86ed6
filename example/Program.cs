/*
 * Does the frame application's part: traces to the console with the time, connects the UI layer
 * to the DTM server given as arguments, prints the events it raises and runs the commands read
 * from standard input, one a line:
 *   load <tag> <Fdt11x|Fdt12x>, reload <tag>, unload <tag>, trace <tag> <text>, audit <tag> <text>
 */
using System;
using System.Diagnostics;
using PELDERIX;
using PELDERIX.DtmContext;
using PELDERIX.Logging;
using PELDERIX.UIFrameCore;
using PELDERIX.UIFrameCore.DtmContextManagement;

namespace Example
{
    /// <summary>
    /// Holds the whole session: Main sets up tracing and the user, connects, then hands each input
    /// line to Run until input ends, while the four handlers only print what the UI layer reports.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The single user, named after the OS account and given the fixed role Operator;
        /// Initialize and every load receive this same object.
        /// </summary>
        private static FAUserInfo mUser = new FAUserInfo();

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: Example <server> <port>");
                return;
            }
            // Trace output, including the UI layer's internal and UI log lines, goes to the
            // console, and AutoFlush makes each line appear at once.
            Trace.Listeners.Add(new TextWriterTraceListenerWithTime(Console.Out));
            Trace.AutoFlush = true;
            mUser.Name = Environment.UserName;
            mUser.Role = "Operator";

            UIFrameCore core = UIFrameCore.Instance;
            // The handlers are attached before Initialize, so they are in place before the first
            // command can run.
            core.DtmLifeCycleManagement.DtmContextDtmLoadedEvent += new DtmContextFuctionCompletedEventHandler(OnLoaded);
            core.DtmLifeCycleManagement.DtmContextDtmReLoadedEvent += new DtmContextFuctionCompletedEventHandler(OnReloaded);
            core.DtmLifeCycleManagement.DtmContextDtmUnloadedEvent += new DtmContextFuctionCompletedEventHandler(OnUnloaded);
            core.DTMWorksServiceShutdownEvent += new PELDERIX.ServiceClients.DTMWorksServiceShutdownEventHandler(OnShutdown);
            core.Initialize(args[0], args[1], mUser, new FAClientAppInfo(), new AdditionalInfo(), true);
            // When the core reports that it is not initialized, the program ends before reading
            // any command.
            if (!core.IsInitialized)
            {
                Console.WriteLine("No DTM server answers at " + args[0] + ":" + args[1] + ".");
                return;
            }

            string line;
            // ReadLine returns null at end of input, which ends the loop and uninitializes the
            // core; an empty line splits into one word and gets the help text.
            while ((line = Console.ReadLine()) != null)
            {
                // Splitting into at most three parts keeps spaces in free text: "trace dev1 hello
                // world" gives trace, dev1 and "hello world".
                string[] words = line.Split(new char[] { ' ' }, 3);
                if (words.Length < 2)
                {
                    Console.WriteLine("Commands: load <tag> <Fdt11x|Fdt12x>, reload <tag>, unload <tag>, trace <tag> <text>, audit <tag> <text>");
                    continue;
                }
                // A command without a third word, such as "unload dev1", passes an empty rest.
                Run(words[0], words[1], words.Length > 2 ? words[2] : string.Empty);
            }
            core.Uninitialize();
        }

        private static void Run(string command, string tag, string rest)
        {
            IDtmLifeCycleManagement lifeCycle = UIFrameCore.Instance.DtmLifeCycleManagement;
            switch (command)
            {
                case "load":
                    FAFdtVersion version;
                    // The parse is case-sensitive. "load dev1" with no version fails here, and a
                    // number such as 1 also parses, to Fdt12x.
                    if (!Enum.TryParse<FAFdtVersion>(rest, out version))
                    {
                        Console.WriteLine("Usage: load <tag> <Fdt11x|Fdt12x>");
                        break;
                    }
                    FADtmInfo dtmInfo = new FADtmInfo();
                    dtmInfo.FdtVersion = version;
                    // The tag serves as both the unique tag and the display label; every other
                    // description is a new empty object.
                    lifeCycle.LoadDtm(tag, tag, new FADevicePathInfo(), new FADeviceTypeInfo(), dtmInfo, new FAInstanceConfig(), new FAInstanceDataInfo(), mUser);
                    break;
                case "reload":
                    lifeCycle.ReloadDtm(tag, new FAInstanceDataInfo(), new FADtmInfo());
                    break;
                case "unload":
                    lifeCycle.UnloadDtm(tag);
                    break;
                case "trace":
                case "audit":
                    // The as cast yields null both when the result is null and when it is not an
                    // IFdt2DtmContext, which an Fdt1DtmContext is not.
                    IFdt2DtmContext context = UIFrameCore.Instance.GetDtmContext(tag) as IFdt2DtmContext;
                    if (context == null)
                    {
                        Console.WriteLine(tag + " has no FDT2 DTM context.");
                    }
                    else if (command == "trace")
                    {
                        // A new DtmLogger is built over the context for each command, and its
                        // message is the rest of the line, which may be empty.
                        new DtmLogger(context).ProcessUiTraceLog(new TraceLoggerInfo(rest));
                    }
                    else
                    {
                        new DtmLogger(context).ProcessUiAuditTrailLog(new AuditTrailLoggerInfo(rest));
                    }
                    break;
                default:
                    Console.WriteLine("Unknown command: " + command);
                    break;
            }
        }

        /// <summary>
        /// Each of the three completion handlers prints the tag, the success flag and the status,
        /// whose Status reads Successful or Failed.
        /// </summary>
        private static void OnLoaded(string tag, bool isSuccessful, FAOperationStatusInfo status)
        {
            Console.WriteLine("DTM loaded: " + tag + " " + isSuccessful + " " + status.Status);
        }

        private static void OnReloaded(string tag, bool isSuccessful, FAOperationStatusInfo status)
        {
            Console.WriteLine("DTM reloaded: " + tag + " " + isSuccessful + " " + status.Status);
        }

        private static void OnUnloaded(string tag, bool isSuccessful, FAOperationStatusInfo status)
        {
            Console.WriteLine("DTM unloaded: " + tag + " " + isSuccessful + " " + status.Status);
        }

        private static void OnShutdown()
        {
            Console.WriteLine("DTM server shut down.");
        }
    }
}
