/*
 * Declares an empty Utility_Ini class in the Tools namespace.
 */
using System.Windows;

namespace Tools
{
    public class Utility_Ini
    {
       
    }
}
