/*
 * Server entry point. It wires a crash logger, initializes native code, loads configuration,
 * registers the chat module, then serves requests. The crash logger writes to a file beside the
 * assembly, falling back to the console and then the event log.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Timers;
using VCLib.Common.Tasks;
using Timer = System.Timers.Timer;
using NativeCrypto;
using VCLib.Server;

namespace TELNOTO.ServerApp
{
    public static class App
    {
        /// <summary>
        /// Starts the server: the crash log, the native library, the settings section and the chat
        /// module; then it serves requests from standard input until the input ends.
        /// </summary>
        public static void Main()
        {
            // Registered first so that failures in every later startup step still reach the crash
            // log.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            NativeInterop.EnsureInitialized();
            // The return value is discarded; the call is made so the section handler runs and
            // loads the settings.
            ConfigurationManager.GetSection("IxbeVel");
            var starter = new ModuleStarter();
            // The module receives the starter in its constructor; no reference to it is kept here.
            new Chat.ChatModule(starter);
            // AppSettings returns null when the EntityDataFile key is missing.
            starter.Start(ConfigurationManager.AppSettings["EntityDataFile"]);
            starter.Serve(Console.In);
        }

        private static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e )
        {
            try
            {
                // The true argument opens the file in append mode, so each crash adds to earlier
                // entries.
                StreamWriter sw = new StreamWriter( Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), "unhandle.log" ), true );
                try
                {
                    sw.WriteLine( System.DateTime.Now.ToString() );
                    sw.WriteLine( "Exception stack trace: {0}", Convert.ToString( e.ExceptionObject ) );
                    // Convert.ToString gives an empty string for null, so this line prints an
                    // explicit null marker instead.
                    sw.WriteLine( "Exception object: {0}", ( e.ExceptionObject == null ) ? "<NULL>" : e.ExceptionObject.ToString() );
                    sw.WriteLine( "IsTerminating: {0}", e.IsTerminating );
                    Tools.WriteExceptionDetail( sw );
                }

                finally
                {
                    if ( sw != null )
                        sw.Close();
                }
            }
            catch ( System.Exception ex )
            {
                try
                {
                    // Runs when the log file cannot be written, for example because the directory
                    // is read-only.
                    Console.WriteLine( ex.ToString() );
                    Console.WriteLine();
                    Console.WriteLine( "UnhandledException:" );
                    Console.WriteLine( Convert.ToString( e.ExceptionObject ) );
                    Console.WriteLine();
                }
                catch ( System.Exception elex )
                {
                    string msg = "TELNOTO.Starter: " + elex.ToString();
                    // The message is capped at 32766 characters, the EventLog.WriteEntry limit;
                    // longer text makes the call throw.
                    EventLog.WriteEntry( "TELNOTO", msg.Substring( 0, ( msg.Length > 32766 ? 32766 : msg.Length ) ), EventLogEntryType.Error);
                }
            }
        }
    }
}
