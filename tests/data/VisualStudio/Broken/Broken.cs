/// <summary>
/// Source of the Broken project, which the test expects to fail to compile.
/// </summary>
public class Broken { public int Answer() { return "not an int"; } }
