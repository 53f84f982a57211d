// Stand-in for the .xls reader's namespace Excel.Log: the BinaryFormat files import it and call nothing in it.
namespace Excel.Log
{
    public static class Log
    {
    }
}
