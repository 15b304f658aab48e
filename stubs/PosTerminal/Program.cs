/*
 * Stand-in for a payment terminal device, as a program: starts the Argentea or the Ingenico 17
 * stand-in on the loopback ports named on the command line, e.g.
 *   dotnet run --project stubs/PosTerminal -- argentea 40001 40002 40003 40004 40005
 *   dotnet run --project stubs/PosTerminal -- ingenico 40010
 * and answers the drivers until it is stopped (Ctrl+C or SIGTERM).
 */
namespace Valnotia.Stubs.PosTerminal;

public static class Program
{
    public static int Main(string[] args)
    {
        StandInTerminal? terminal = args.FirstOrDefault()?.ToLowerInvariant() switch
        {
            "argentea" => new ArgenteaTerminal(),
            "ingenico" => new IngenicoTerminal(),
            _ => null
        };
        var ports = args.Skip(1).Select(a => int.TryParse(a, out var p) ? p : -1).ToArray();
        if (terminal == null || ports.Length == 0 || ports.Any(p => p < 0))
        {
            Console.Error.WriteLine("usage: PosTerminal argentea|ingenico PORT [PORT...]");
            return 2;
        }
        terminal.Start(ports);
        Console.WriteLine($"{args[0]} stand-in terminal listening on 127.0.0.1:{string.Join(", ", terminal.Ports)}");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
