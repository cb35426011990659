// Stand-in for the program's hidden string table, which is not here: it returns "#" and the id.
namespace HiddenStrings
{
    public static class ResourceStrings
    {
        public static string GetString(int id)
        {
            return "#" + id;
        }
    }
}
