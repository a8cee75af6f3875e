/// <summary>
/// Console program that prints "app"; the sample App project builds from it.
/// </summary>
public static class Program { public static void Main() { System.Console.WriteLine("app"); } }
