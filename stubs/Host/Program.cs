// The Android host: runs GarlaDor on the stand-ins and plays the phone's screen and touch on the console.
using System;
using GarlaDor.Host;

using (var host = HostRunner.Start())
{
    string line;
    while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
    {
        if (line.Trim() == "")
            continue;
        try
        {
            host.Send(line);
        }
        catch (Exception e)
        {
            Console.WriteLine("? " + e.Message);
        }
        if (host.Activity.IsFinishing)
            break;
    }
}
HostRunner.StopBackend();
return 0;
