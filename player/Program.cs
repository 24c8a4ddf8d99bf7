// The start of Tagtool: does the Unity host's part (see README). Filled in by the issue "The start".
public static class Program
{
    public static int Main(string[] theArgs)
    {
        return 0;
    }
}
