// ap stands for the project's hidden text: each number names a string that is not shipped with
// this source. le returns an empty string for every number and decodes nothing.
public static class ap
{
    public static string le(int n)
    {
        return string.Empty;
    }
}
