// Stand-in for the JaneFreeRider program, which ChromeDriverUpdater starts again when it is done.
using System;

internal class Program {
    private static void Main() {
        Console.WriteLine("JaneFreeRider stand-in started in " + AppDomain.CurrentDomain.BaseDirectory);
    }
}
