// Stand-in for the program's hidden string table, which is not here: it returns "#" and the id.
namespace M0GugyG7UKJTfX8WOO
{
    public static class ResourceStrings
    {
        public static string GetString(int id)
        {
            return "#" + id;
        }
    }
}
