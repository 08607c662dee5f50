/*
 * Reads the box's NMEA configuration through NMEACfg and prints its port and enabled sentences.
 * With arguments, it then writes changes back. The first argument is a comma list of sentence
 * names that replaces the whole enabled set. The second is a baud rate, assigned after the
 * sentences.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torrimex.Navsuite.NMEAConfiguration.Example
{
    /// <summary>
    /// Reads the box's NMEA configuration; given a comma list of sentences and a baud rate, sets them
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Sends Trace output to the console, so anything written through Trace, such as
            // ExceptionManager's errors, appears with the program's output.
            Trace.Listeners.Add(new ConsoleTraceListener());

            NMEACfg nmeaCfg = new NMEACfg();
            CfgSetting setting = nmeaCfg.Cfg;
            // A null Cfg means nothing was read, so the program stops before touching any setting.
            if (setting == null)
            {
                Console.WriteLine("No configuration was read from the box");
                return;
            }
            Console.WriteLine("Read port " + setting.PortNumber + ": " + EnabledSentences(setting));

            if (args.Length > 0)
            {
                // Every known sentence is cleared first, so the argument list replaces the enabled
                // set; for example "GGA,ZDA" leaves exactly those two at 1.
                foreach (string name in Enum.GetNames(typeof(CfgSetting.NMEASentences)))
                {
                    setting.SentenceSettings[name] = 0;
                }
                // RemoveEmptyEntries drops blanks from doubled or trailing commas such as
                // "GGA,,ZDA,"; names that are not already keys are reported and left out.
                foreach (string name in args[0].Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (setting.SentenceSettings.ContainsKey(name))
                    {
                        setting.SentenceSettings[name] = 1;
                    }
                    else
                    {
                        Console.WriteLine("Skipped unknown sentence " + name);
                    }
                }
                // The edited setting is assigned back to Cfg to send it.
                nmeaCfg.Cfg = setting;
                Console.WriteLine("Set sentences: " + EnabledSentences(setting));
            }

            if (args.Length > 1)
            {
                // int.Parse throws on a non-number, which ends the program after the sentences
                // were already assigned.
                int baudRate = int.Parse(args[1]);
                nmeaCfg.BaudRate = baudRate;
                Console.WriteLine("Set baud rate: " + baudRate);
            }
        }

        private static string EnabledSentences(CfgSetting setting)
        {
            List<string> enabled = new List<string>();
            foreach (KeyValuePair<string, int> sentence in setting.SentenceSettings)
            {
                // Only the value 1 counts as enabled; with none enabled the result is an empty
                // string.
                if (sentence.Value == 1)
                {
                    enabled.Add(sentence.Key);
                }
            }
            return string.Join(",", enabled);
        }
    }
}
