/*
 * Reads each value with Date.Parse in the given format and the ru-RU culture, and prints a line a
 * value: the value, the date written back in the same format and its long ru-RU form.
 *
 *   dotnet run --project example -- yyyy-NN-nn 2024-05-17 2024-05-00 2024-00-00 2024-13-01 abc
 */
using System;
using System.Globalization;
using System.ObjectModel.DataProcessing;

namespace Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <format> <value>...");
                return 2;
            }

            var culture = CultureInfo.GetCultureInfo("ru-RU");
            var format = args[0];
            for (int i = 1; i < args.Length; i++)
            {
                try
                {
                    var date = Date.Parse(args[i], format, culture);
                    if (date == null)
                        Console.WriteLine("{0}\tcannot be read", args[i]);
                    else
                        Console.WriteLine("{0}\t{1}\t{2}", args[i], date.ToString(format, culture), date.ToLongDateString(culture));
                }
                catch (CalendarException e)
                {
                    Console.WriteLine("{0}\t{1}", args[i], e.Message);
                }
            }
            return 0;
        }
    }
}
