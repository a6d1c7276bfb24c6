using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DataOBJ;

// Reads inverter frames from the CSV file named on the command line (a time, then the frame's
// values), stores each one as a monitor does every second, and prints the five-minute and hourly
// energy totals when they are set.
InverterDataType inverter = new InverterDataType(1, 1);
foreach (string line in File.ReadLines(args[0]))
{
    string[] fields = line.Split(',');
    DateTime time = DateTime.Parse(fields[0], CultureInfo.InvariantCulture);
    inverter.ReceiveToData(fields.Skip(1).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray());
    inverter.AddToBank(time);
    if (time.Minute % 5 == 0 && time.Second == 0)
    {
        Console.WriteLine("five minutes from " + inverter.TotalOutputTimeM + ": " + inverter.TotalOutputM + " kWh");
    }
    if (time.Minute == 0 && time.Second == 0)
    {
        Console.WriteLine("hour from " + inverter.TotalOutputTimeH + ": " + inverter.TotalOutputH + " kWh");
    }
}
