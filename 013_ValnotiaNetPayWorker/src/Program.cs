namespace Valnotia.Net.Pay.Worker;

public static class Program
{
    public static int Main(string[] args) => 0;
}
