/*
 * Print and PrintProperties accept any object, including caught exceptions, and return without
 * effect.
 */
namespace Lanbenia.Designers.Utils
{
    internal static class Diagnostics
    {
        public static void Print(object obj)
        {
        }

        public static void PrintProperties(object obj)
        {
        }
    }
}
