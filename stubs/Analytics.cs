// Stand-in for the analytics service the game reports to: no service is reachable here, so each
// event is printed on one line with its payload.
using System;
using System.Collections.Generic;
using System.Text.Json;

public static class Analytics
{
    public static void ReportEvent(string eventName, Dictionary<string, object> payload) =>
        Console.WriteLine($"[analytics] {eventName} {JsonSerializer.Serialize(payload)}");
}
