/// <summary>
/// Library class whose static Answer method always returns 42.
/// </summary>
public class Lib { public static int Answer() { return 42; } }
